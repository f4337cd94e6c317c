/*
 * Holds a clan identifier string on a UI object for other code to read.
 */
using UnityEngine;

public class ButtonClanID : MonoBehaviour
{
    public string ClanID;
}
