using UnityEngine;

/// <summary>
/// Switches the UI into and out of viewing another player's base. BeginObserving stores whom to
/// watch, shows the return panel and hides the player's quick buttons and card hand. ReturnHome
/// undoes these steps and broadcasts "ReturnFromObservation" to the object named "Player".
/// </summary>
public class ObservingPlayer : MonoBehaviour {

	public GameObject ReturnHomePanel;
	public UILabel VisitingLabel;

	/// <summary>
	/// Reads the stored data, so it is null until BeginObserving has run.
	/// </summary>
	public string ObservedPlayerId { get { return targetData.PlayerId; } }
	public struct ObservationData
	{
		public string PlayerName;
		public string PlayerId;

		public ObservationData(string inName, string inId)
		{
			PlayerName = inName;
			PlayerId = inId;
		}
	}
	ObservationData targetData;
	
	void OnReturnHomeClick(GameObject btn)
	{
		ReturnHome();
	}

	void ReturnHome()
	{
		enabled = false;
		ReturnHomePanel.SetActive(false);
		GameObject player = GameObject.Find("Player");
		player.GetComponent<UIPanelReferences>().QuickButtons.SetActive(true);
		player.GetComponent<UIPanelReferences>().PanelCardHandUI.SetActive(true);
		player.BroadcastMessage("ReturnFromObservation");
	}

	void BeginObserving(ObservationData data)
	{
		targetData = data;
		enabled = true;
		ReturnHomePanel.SetActive(true);
		GameObject player = GameObject.Find("Player");
		player.GetComponent<UIPanelReferences>().QuickButtons.SetActive(false);
		player.GetComponent<UIPanelReferences>().PanelCardHandUI.SetActive(false);
		// The "%name" placeholder in the localized text is replaced with the observed player's
		// name.
		VisitingLabel.text = Localization.instance.Get("VisitingLabel").Replace("%name", targetData.PlayerName);
	}

}
