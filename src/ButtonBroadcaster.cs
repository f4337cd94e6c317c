/*
 * Stores the message name that BuildingPieMenu.OnItemPress broadcasts when this item is pressed.
 */
using UnityEngine;

public class ButtonBroadcaster : MonoBehaviour
{
  public string BroadcastString;
}
