/*
 * Opens the defender panel over the game view, hiding the experience UI and filling in the base
 * name and avatar according to the current game mode.
 */
using UnityEngine;

public class PanelDefender : MonoBehaviour
{
	private AttackingArmyManager attackManager;

	public UILabel BaseNameLabel;

	public static PanelDefender Open(AttackingArmyManager manager)
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
		GameObject panelDefender = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelDefender;
		panelDefender.SetActive(value: true);
		PanelDefender component = panelDefender.GetComponent<PanelDefender>();
		component.attackManager = manager;
		// Replay shows the attacker's name and defending shows the mission name. Other modes show
		// the manager's base name, or Unknown, with line breaks turned into spaces.
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
		{
			component.BaseNameLabel.text = ReplayManager.instance.ReplayAttackerName;
		}
		else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
		{
			component.BaseNameLabel.text = manager.AttackData.DefenseMission.DisplayName;
		}
		else
		{
			string text = manager.BaseDisplayName ?? "Unknown";
			component.BaseNameLabel.text = text.Replace("\n", " ");
		}
		// Only the defending and replay modes set an avatar; other modes leave the widget as it
		// was.
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
		{
			component.GetComponent<AvatarWidget>().SetAvatarTexture(manager.AttackData.DefenseMission.Portrait);
		}
		else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
		{
			component.GetComponent<AvatarWidget>().SetAvatarImage(ReplayManager.instance.AttackerAvatarImg);
		}
		return component;
	}

	private void Start()
	{
	}

	public void HidePanel()
	{
		base.gameObject.SetActive(value: false);
	}
}
