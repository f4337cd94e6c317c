/*
 * Component that points to a CardInfo for other scripts to read.
 */
using UnityEngine;

public class CardInfoReference : MonoBehaviour
{
    public CardInfo CardInfoToReference;
}
