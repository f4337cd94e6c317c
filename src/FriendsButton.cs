/*
 * Opens the friends panel in normal mode when sent ShowFriends.
 */
using UnityEngine;

public class FriendsButton : MonoBehaviour
{
	private void ShowFriends()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().FriendsPanel.InitNormalMode("MainUI");
	}
}
