/*
 * Static helpers that show or hide the session-wait panel, which they find through the Player
 * object's UIPanelReferences. Open first broadcasts OnOpenSessionWait under the UI root, except
 * while the tutorial is on rails.
 */
using UnityEngine;

public class PanelSessionWait : MonoBehaviour {
	public static void Open()
	{
		if (!TutorialManager.instance.IsOnRails())
		{
			GameObject.Find("UI Root (2D)").BroadcastMessage("OnOpenSessionWait", SendMessageOptions.DontRequireReceiver);
		}
		GameObject panel = GetPanel();
		if(!panel.activeSelf)
			panel.SetActive(true);
	}
	public static void Close()
	{
		GameObject panel = GetPanel();
		panel.SetActive(false);
	}
	private static GameObject GetPanel()
	{
		GameObject goPlayer = GameObject.Find("Player");
		if (goPlayer != null)
		{
			return goPlayer.GetComponent<UIPanelReferences>().SessionWaitPanel;
		}
		return null;
	}
}
