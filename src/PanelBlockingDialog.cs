/*
 * Shows a modal message panel with a title, a description and optionally a random localized tip.
 * It tags each opening with a dialog name so a tagged Close only closes the dialog it belongs to.
 * Closing is deferred by a short Invoke that any new opening cancels, so a quick close followed by
 * an open leaves the panel visible.
 */
using UnityEngine;

public class PanelBlockingDialog : MonoBehaviour {
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;

	public GameObject TipsObj;
	public UILabel LabelTip;

	public int numTips = 21;

	static string currentDialog;

	/// <summary>
	/// Uses the Player object's panel reference when it exists. Otherwise it searches the Anchor
	/// object's direct children for one named "PanelBlockingDialog", and returns null if none
	/// matches.
	/// </summary>
	static GameObject GetPanel() {
		var player = GameObject.Find("Player");
		if(player != null)
			return player.GetComponent<UIPanelReferences>().BlockingDialog;

		var anchor = GameObject.Find("Anchor");
		for(int i = 0; i < anchor.transform.childCount; ++i) {
			if(anchor.transform.GetChild(i).name == "PanelBlockingDialog") {
				return anchor.transform.GetChild(i).gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// The tag is stored before anything else, so a later Close(tag) matches the most recent
	/// opening. The default empty tag matches Close("").
	/// </summary>
	public static void Open(string title, string description, string newCurrentDialog = "", bool bShowTips = false) {
		currentDialog = newCurrentDialog;
		GameObject panelObj = GetPanel();

		if (!panelObj.activeSelf) {
			panelObj.SetActive(true);
		}

		var panelSelf = panelObj.GetComponent<PanelBlockingDialog>();
		panelSelf.OpenInternal(title, description);
		if (bShowTips) {
			ShowTips ();
		}
		else {
			panelSelf.TipsObj.SetActive(false);
		}
	}

	public static void ShowTips() {
		PanelBlockingDialog panelSelf = GetPanel().GetComponent<PanelBlockingDialog>();
		panelSelf.TipsObj.SetActive(true);
		// The integer Range excludes its upper bound, so numTips = 21 picks keys Tips0 through
		// Tips20.
		var i = UnityEngine.Random.Range(0, panelSelf.numTips);
		panelSelf.LabelTip.text = Localization.instance.Get("Tips" + i);
	}

	public static void Close() {
		GameObject panelObj = GetPanel();
		// The panel is hidden 0.01 s later rather than at once. IsOpen still reports true during
		// that delay.
		panelObj.GetComponent<PanelBlockingDialog>().Invoke("FinishClose", 0.01f);
	}

	void FinishClose() {
		gameObject.SetActive(false);
	}

	public static void Close(string restrictDialog) {
		if(restrictDialog == currentDialog) {
			Close();
		}
	}

	public static bool IsOpen() {
		return GetPanel().activeSelf;
	}

	/// <summary>
	/// Builds both keys from the prefix, so a prefix P reads PTitle and PBody.
	/// </summary>
	public static void GetLocalizedStrings(string prefix, out string title, out string body) {
		title = Localization.instance.Get(prefix + "Title");
		body = Localization.instance.Get(prefix + "Body");
	}

	public static void OpenLocalized(string prefix, bool bShowTips = false) {
		string title;
		string body;

		GetLocalizedStrings(prefix, out title, out body);

		// The prefix doubles as the dialog tag, so Close(prefix) closes only this dialog.
		Open(title, body, prefix, bShowTips);
	}
	
	public void OpenInternal(string title, string description) {
		TitleLabel.text = title;
		DescriptionLabel.text = description;
		// Cancels a pending deferred close so the dialog just reopened is not hidden by an earlier
		// Close.
		CancelInvoke("FinishClose");
	}
}
