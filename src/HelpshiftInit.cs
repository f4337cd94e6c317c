/*
 * Builds and installs the support SDK in Start. OpenHelpshift, which needs help to be set by then,
 * tags the user with their UberNet id and opens a conversation with empty metadata.
 */
using UnityEngine;

using Helpshiftandroid;
using System.Collections.Generic;
public class HelpshiftInit : MonoBehaviour {

	private Support help;

	// Use this for initialization
	void Start () {
		InitHelpshift();
	}
	
	void InitHelpshift () {
		help = new Support();
		help.install("SDK_API_KEY", "support.example", "APP_ID");
	}

	void OpenHelpshift()
	{
		help.setUserIdentifier(UberNet.GetUberId());

		Dictionary<string, object> curUserMetaData = new Dictionary<string, object>() { };
		help.showConversation(curUserMetaData);
	}
}
