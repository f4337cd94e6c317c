/*
 * Carries an NPC base name and a base index, hidden from the inspector, for other code to read
 * from this button.
 */
using UnityEngine;

public class ButtonSinglePlayerInfo : MonoBehaviour
{
    public string NPCBaseName;

    [HideInInspector]
    public int BaseIndex = 0;
}
