/*
 * One row in a list of defenses. Init stores the defense data, fills the labels and sets the
 * buttons. OnUIUnlock sets the buttons again. The revenge and replay clicks send the stored data
 * up the hierarchy.
 */
using UnityEngine;

public class DefenseListElement : MonoBehaviour
{
	public UILabel DisplayLabel;
	public UILabel TicketLabel;
	public UILabel TimestampLabel;
	public UIButton RevengeButton;
	public UIButton ReplayButton;
	public UIButton ShareButton;
	
	public SavedDefenseData.DefenseData defenseData;
	
	
	public void Init(SavedDefenseData.DefenseData data)
	{
		defenseData = data;
		
		DisplayLabel.text = data.DisplayName;
		// The "%d" in the localized text is replaced with the ticket count, for example "12".
		TicketLabel.text = Localization.instance.Get ("TicketsStolen").Replace ("%d", data.Tickets.ToString ());
		// The stored timestamp is converted to local time for display.
		TimestampLabel.text = data.Timestamp.ToLocalTime().ToString();
		
		SetButtonStates();		
	}
	
	private void OnUIUnlock()
	{
		SetButtonStates();	
	}

	private void SetButtonStates()
	{
		RevengeButton.isEnabled = !defenseData.bRevengeTaken;
		// Replay is possible with a loaded, non-empty replay or with a replay key. Sharing needs
		// the key.
		bool bReplay = (defenseData.replay != null && !defenseData.replay.IsEmpty) ||
			(defenseData.replayKey != null && defenseData.replayKey != string.Empty);
		ReplayButton.isEnabled =bReplay;
		ShareButton.isEnabled = defenseData.replayKey != null && defenseData.replayKey != string.Empty;
	}
	
	private void OnRevengeClick(GameObject btn)
	{
		SendMessageUpwards("RevengeAttack", defenseData);
	}
	
	private void OnReplayClick(GameObject btn)
	{
		SendMessageUpwards("WatchReplay", defenseData);
	}
	
	private void OnShareClick(GameObject btn)
	{
		// Sharing posts the data to the chat container, sends "Close" up the hierarchy and hides
		// the attack UI.
		GameObject.Find("PanelChatContainer").BroadcastMessage("ShareReplay", defenseData);
		SendMessageUpwards("Close");
		
		GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUI.SetActive(false);
	}
}
