/*
 * Shows the text of recent clan events on this label for six seconds, hiding it afterwards. Events
 * that are not recent are ignored.
 */
using UnityEngine;
using System;

public class ClanEventNotifierLabel : MonoBehaviour {
	UILabel label;

	void Awake()
	{
		label = GetComponent<UILabel>();
	}

	// Use this for initialization
	void Start () {
		var manager = GameObject.Find("Player").GetComponent<ClanManager>();
		manager.OnClanEvent += OnClanEvent;
	}

	void OnClanEvent(string str, ClanManager.ClanEventType eventType, string a, string b, string c, DateTime timestamp, bool bRecent, string displayName, PriteRen.XMLElement extra)
	{
		if(bRecent)
		{
			label.text = str;
			label.enabled = true;
			// Cancelling the pending hide gives the latest event the full six seconds.
			CancelInvoke("HideBubble");
			Invoke("HideBubble", 6);
		}
	}

	void HideBubble()
	{
		print("HideBubble");
		label.enabled = false;
	}

}
