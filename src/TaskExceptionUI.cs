/*
 * A modal panel that shows a stack of task problems, topmost first, each offering a paid finish or
 * a cancel. Finishing an entry the player cannot afford opens the credit shop and sets a flag.
 * Update then waits for that dialog to close and for the entry to become affordable before
 * finishing it. The panel closes once the stack is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TaskExceptionUI : MonoBehaviour {
	Stack<TaskExceptionInfo> exceptions;
	int lastCredits;

	public UILabel TitleLabel;
	public UILabel DescriptionLabel;
	public UILabel FinishLabel;
	public UILabel CancelLabel;
	public UILabel LevelLabel;
	
	public CardUIPartsReference CardParts;
	public GameObject LevelContainer;
	public GameObject CapsIcon;
	public GameObject CurrencyCard;
	bool bWaitingForCredits;
	
	void Awake()
	{
		print ("awake");
		exceptions = new Stack<TaskExceptionInfo>();
	}

	void Finish()
	{
		if(exceptions.Count > 0) {
			if (!exceptions.Peek().CanResolve) {
				// Nothing is popped here, so Update can retry the same entry.
				GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("TaskException");
				bWaitingForCredits = true;
				return;
			}
			bWaitingForCredits = false;
			exceptions.Pop().OnFinish();
			if(exceptions.Count == 0) {
				UIManager.RemoveModalObject(this);
				Close();
			} else {
				
				UpdateUI();
			}
		}
	}

	/// <summary>
	/// Drops the top entry without a callback; Cancel calls OnCancel first.
	/// </summary>
	void PopException()
	{
		bWaitingForCredits = false;
		exceptions.Pop();
		if(exceptions.Count == 0) {
			UIManager.RemoveModalObject(this);
			Close();
		} else {
			UpdateUI();
		}
	}

	public static void AddException(TaskExceptionInfo info)
	{

		GameObject anchor = GameObject.Find("Anchor - Center");
		PanelSelector panelSelector = anchor.GetComponent<PanelSelector>();

		GameObject exceptionPanel = panelSelector.panels.Find( o => o.name == "PanelTaskException");
		if (exceptionPanel == null) { print ("panel not found"); return; }
		// Activating the panel first lets Awake create the stack before the entry is pushed.
		exceptionPanel.SetActive(true);
	
		exceptionPanel.GetComponent<TaskExceptionUI>().InternalAddException(info);

		TweenScale scaleComponent = exceptionPanel.GetComponent<TweenScale>();
		scaleComponent.method = UITweener.Method.BounceIn;
		scaleComponent.duration = 0.5f;
		scaleComponent.Play(true);

	}

	void InternalAddException(TaskExceptionInfo info)
	{
		exceptions.Push(info);
		
		// Only the first entry registers the modal; each new entry goes on top and is drawn, and
		// the ones underneath show again as the ones above are popped.
		if(exceptions.Count == 1) {
			UIManager.AddModalObject(this);
		}
		UpdateUI();
	}
	
	string FinishString(int cost, bool hasEnough, string message)
	{
		if(hasEnough) {

			message = Localization.instance.Get(message);
			
			// With cost 13, a message containing %d gets 13 in its place; without %d the cost goes
			// on its own line.
			if (message.Contains("%d")) {
				return message.Replace("%d", cost.ToString());
			} 
			return message + "\n" + cost;
		} else {
			// Shows the shortfall: cost 13 with 5 credits puts 8 in place of %m.
			int difference = cost - GameObject.Find("Player").GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount;
			
			return Localization.instance.Get("TaskExceptionGetMore").Replace("%m", difference.ToString());
		}
	}
	
	void UpdateUI()
	{
		TitleLabel.text = exceptions.Peek().Title;
		DescriptionLabel.text = exceptions.Peek().ResolveString;
		exceptions.Peek().SetCard(this);
		exceptions.Peek().SetLevel(this);
		
		FinishLabel.text = FinishString(exceptions.Peek().ResolveCost, exceptions.Peek().CanResolve, exceptions.Peek().AcceptButtonString);
		CancelLabel.text = Localization.instance.Get("TaskExceptionCancel");
	}

	void Update()
	{
		if (bWaitingForCredits) {

			// Waits until no blocking dialog is open and the top entry has become affordable.
			if (!PanelBlockingDialog.IsOpen() && exceptions.Peek().CanResolve) {
				UpdateUI();
				bWaitingForCredits = false;
				GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.SetActive(false);
				Finish();
			}

		}
	}
	
	void HideUI()
	{
		this.gameObject.SetActive(false);
	}

	void Close()
	{
		// Every entry still on the stack is cancelled before the panel hides.
		while (exceptions.Count > 0) {
			exceptions.Pop().OnCancel();
		}

		UIManager.RemoveModalObject(this);
		
		TweenScale scaleComponent = this.GetComponent<TweenScale>();
		scaleComponent.method = UITweener.Method.EaseOut;
		scaleComponent.duration = 0.25f;
		scaleComponent.Play(false);

		// Hides after the 0.25 s shrink so the tween can finish.
		Invoke("HideUI", 0.25f);
	}

	void Cancel()
	{
		exceptions.Peek().OnCancel();
		PopException();
	}
}
