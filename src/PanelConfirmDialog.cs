/*
 * Shows one modal confirmation panel and queues requests to it. The static openers find the panel,
 * activate it and run OpenInternal on it, so callers can yield until the player answers. Ordinary
 * requests wait their turn through a ticket counter, a forceTopmost request interrupts them
 * through TopmostResponse, and answers return through the caller's DialogResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelConfirmDialog : MonoBehaviour
{
	/// <summary>
	/// The caller may set bCancel to dismiss the dialog from outside; on exit both fields are
	/// overwritten with the dialog's own click flags.
	/// </summary>
	public class DialogResponse
	{
		public bool bAcceptClicked;

		public bool bCancel;
	}

	public UILabel TitleLabel;

	public UILabel DescriptionLabel;

	public UILabel ConfirmLabel;

	public UILabel CancelLabel;

	public Transform ConfirmButton;

	public Vector3 CenteredLocalPosition;

	public GameObject CancelButton;

	private Vector3 DefaultPosition = Vector3.zero;

	/// <summary>
	/// Ticket queue: MaxIndex is the next ticket handed out, and UsageIndex is the ticket currently
	/// allowed to show.
	/// </summary>
	private long UsageIndex;

	private long MaxIndex;

	private bool bAccepted;

	private bool bCancelled;

	/// <summary>
	/// Response of the forceTopmost dialog now holding the panel, or null; other dialogs stall
	/// while it is set.
	/// </summary>
	private DialogResponse TopmostResponse;

	private bool bWasTopmost;

	private void Init()
	{
		if (DefaultPosition == Vector3.zero)
		{
			DefaultPosition = ConfirmButton.localPosition;
		}
	}

	/// <summary>
	/// Prefers the panel referenced by the Player object's UIPanelReferences; without a Player it
	/// scans the direct children of Anchor by name and returns null if none matches.
	/// </summary>
	private static GameObject GetPanel()
	{
		GameObject gameObject = GameObject.Find("Player");
		if (gameObject != null)
		{
			return gameObject.GetComponent<UIPanelReferences>().ConfirmDialog;
		}
		GameObject gameObject2 = GameObject.Find("Anchor");
		for (int i = 0; i < gameObject2.transform.childCount; i++)
		{
			if (gameObject2.transform.GetChild(i).name == "PanelConfirmDialog")
			{
				return gameObject2.transform.GetChild(i).gameObject;
			}
		}
		return null;
	}

	public static bool IsOpen()
	{
		return GetPanel().activeSelf;
	}

	public static IEnumerator Open(string title, string description, string ok, string cancel = null, DialogResponse response = null)
	{
		GameObject panel = GetPanel();
		// The panel is activated before StartCoroutine because Unity cannot start coroutines on an
		// inactive object.
		if (!panel.activeSelf)
		{
			panel.SetActive(true);
		}
		PanelConfirmDialog dlg = panel.GetComponent<PanelConfirmDialog>();
		yield return dlg.StartCoroutine(dlg.OpenInternal(title, description, ok, cancel, response));
	}

	public static void GetLocalizedStrings(string prefix, out string title, out string body, out string accept, out string decline)
	{
		title = Localization.instance.Get(prefix + "Title");
		body = Localization.instance.Get(prefix + "Body");
		accept = Localization.instance.Get(prefix + "Accept");
		decline = Localization.instance.Get(prefix + "Decline");
	}

	/// <summary>
	/// Keys are the prefix plus Title, Body, Accept and Decline; acceptOnly passes a null cancel
	/// text, which hides the cancel button.
	/// </summary>
	public static IEnumerator OpenLocalized(string prefix, DialogResponse response = null, bool acceptOnly = false, bool forceTopmost = false)
	{
		GetLocalizedStrings(prefix, out string title, out string body, out string accept, out string decline);
		GameObject panel = GetPanel();
		if (!panel.activeSelf)
		{
			panel.SetActive(true);
		}
		PanelConfirmDialog dlg = panel.GetComponent<PanelConfirmDialog>();
		yield return dlg.StartCoroutine(dlg.OpenInternal(title, body, accept, acceptOnly ? null : decline, response, forceTopmost));
	}

	public static IEnumerator OpenLocalized(string prefix, DialogResponse response, Dictionary<string, string> replaceMapping, bool acceptOnly = false, bool forceTopmost = false)
	{
		GetLocalizedStrings(prefix, out string title, out string body, out string accept, out string decline);
		// Each key is replaced in all four strings, so mapping {n} to 3 turns Lose {n} into Lose
		// 3.
		if (replaceMapping != null)
		{
			foreach (KeyValuePair<string, string> item in replaceMapping)
			{
				title = title.Replace(item.Key, item.Value);
				body = body.Replace(item.Key, item.Value);
				accept = accept.Replace(item.Key, item.Value);
				decline = decline.Replace(item.Key, item.Value);
			}
		}
		GameObject panel = GetPanel();
		if (!panel.activeSelf)
		{
			panel.SetActive(true);
		}
		PanelConfirmDialog dlg = panel.GetComponent<PanelConfirmDialog>();
		yield return dlg.StartCoroutine(dlg.OpenInternal(title, body, accept, acceptOnly ? null : decline, response, forceTopmost));
	}

	public IEnumerator OpenInternal(string title, string description, string ok, string cancel, DialogResponse response, bool forceTopmost = false)
	{
		Init();
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.BounceIn;
		ts.duration = 0.5f;
		ts.Play(forward: true);
		// Every new request, topmost or not, first waits for any topmost dialog to finish.
		while (TopmostResponse != null)
		{
			yield return 0;
		}
		if (!forceTopmost)
		{
			// Two queued calls get tickets 0 and 1 and MaxIndex becomes 2; the second waits until
			// the first raises UsageIndex to 1.
			long myIndex = MaxIndex;
			MaxIndex++;
			while (myIndex != UsageIndex)
			{
				yield return 0;
			}
		}
		else
		{
			// The wait loop identifies the topmost dialog by reference, so it needs a response
			// object.
			if (response == null)
			{
				response = new DialogResponse();
			}
			TopmostResponse = response;
		}
		bAccepted = false;
		bCancelled = false;
		TitleLabel.text = title;
		DescriptionLabel.text = description;
		ConfirmLabel.text = ok;
		if (cancel != null)
		{
			CancelButton.SetActive(value: true);
			CancelLabel.text = cancel;
		}
		else
		{
			CancelButton.SetActive(value: false);
		}
		PositionButtons();
		// Runs until the dialog is accepted, cancelled by a click or cancelled through
		// response.bCancel. A non-topmost dialog also keeps waiting while a different topmost
		// response holds the panel, even if a click set bAccepted meanwhile.
		while ((!bAccepted && !bCancelled && (response == null || !response.bCancel)) || (TopmostResponse != null && TopmostResponse != response))
		{
			if (bWasTopmost)
			{
				bWasTopmost = false;
				TitleLabel.text = title;
				DescriptionLabel.text = description;
				ConfirmLabel.text = ok;
				if (cancel != null)
				{
					CancelButton.SetActive(value: true);
					CancelLabel.text = cancel;
				}
				else
				{
					CancelButton.SetActive(value: false);
				}
				PositionButtons();
			}
			yield return 0;
		}
		if (response != null)
		{
			response.bAcceptClicked = bAccepted;
			response.bCancel = bCancelled;
		}
		if (!forceTopmost)
		{
			UsageIndex++;
		}
		else
		{
			// Clearing the flags keeps the topmost click from also answering the covered dialog,
			// and bWasTopmost makes that dialog rewrite its labels.
			bAccepted = false;
			bCancelled = false;
			bWasTopmost = true;
			TopmostResponse = null;
		}
		if (UsageIndex != MaxIndex)
		{
			yield break;
		}
		ClosePanel();
		yield return new WaitForSeconds(0.25f);
		// Rechecked after the close tween because a new request may have arrived during the 0.25 s
		// wait.
		if (UsageIndex == MaxIndex && TopmostResponse == null)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private void OnAccept()
	{
		bAccepted = true;
	}

	private void OnCancel()
	{
		bCancelled = true;
	}

	private void ClosePanel()
	{
		TweenScale component = GetComponent<TweenScale>();
		component.method = UITweener.Method.EaseOut;
		component.duration = 0.25f;
		component.Play(forward: false);
	}

	private void PositionButtons()
	{
		if (CancelButton.activeSelf)
		{
			ConfirmButton.localPosition = DefaultPosition;
		}
		else
		{
			ConfirmButton.localPosition = CenteredLocalPosition;
		}
	}
}
