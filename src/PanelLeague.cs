/*
 * Shows a pop-up summary of the player's league: division icon, division name, rank, medal count
 * and the rank ranges for each icon group. It refuses to open while any watched UI is active or
 * the tutorial is on rails. Opening scales the panel in and hides other UIs; closing scales it
 * out, and after the same delay destroys the icon, shows the other UIs again and deactivates the
 * panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PanelLeague : MonoBehaviour
{
	public GameObject LeagueLoc;
	public UILabel YourLeagueTitle;
	public UILabel RankLabel;
	public UILabel MedalLabel;
	public List<GameObject> UIsToHide;
	public List<GameObject> UIsToWatch;
	public List<GameObject> LeagueBursts;
	public List<UILabel> TopLabels;
	
	GameObject leagueIconObj;
	
	/// <summary>
	/// Set in Awake. If the panel has never been awake, OpenPanel finds it through the Player
	/// references instead.
	/// </summary>
	static internal PanelLeague instance;
	
	void Awake()
	{
		instance = this;
	}
	
	static PanelLeague GetPanel()
	{
		return GameObject.Find("Player").GetComponent<UIPanelReferences>().LeaguePanel;
	}
	
	static public void OpenPanel()
	{
		if (instance == null){
			PanelLeague panel = GetPanel();
			panel.ShowLeagues();
		}else{
			instance.ShowLeagues();
		}
	}
	
	public void ShowLeagues()
	{
		// check our watched UIs
		foreach(GameObject ui in UIsToWatch)
		{
			if (ui.activeSelf)
			{
				return;
			}
		}
		
		// or the tutorial was open
		if (TutorialManager.instance.IsOnRails())
		{
			return;
		}
		SetTopLabels();
		
		gameObject.SetActive(true);
		
		// enable icon and league number
		var division = LeaderboardDivisionManager.GetDivision();
		if (division != null)
		{
			// A new icon is instantiated on each open and destroyed again in CloseUI.
			leagueIconObj = NGUITools.AddChild(LeagueLoc, division.IconPrefab, false);
			if (leagueIconObj != null)
			{
				leagueIconObj.BroadcastMessage("SetLeagueNumber", LeaderboardDivisionManager.GetDivisionString());
			}
		}
		
		// enable text for your league
		YourLeagueTitle.text = Localization.instance.Get("YourDivision").Replace("%s", Localization.instance.Get(LeaderboardDivisionManager.GetDivisionName(LeaderboardDivisionManager.GetDivisionIndex())));
		
		// set proper prefab burst
		SetLeagueBurst();
		
		// enable text for your rank
		if (LeaderboardDivisionManager.GetRankIndex() != -1)
		{
			// The rank index starts at zero, so one is added for display; -1 means there is no
			// rank, and the label is then left unchanged.
			RankLabel.text = Localization.instance.Get("DivisionRank").Replace("%s", (LeaderboardDivisionManager.GetRankIndex() + 1).ToString());
		}
		
		// medal count
		MedalLabel.text = MedalManager.CurrentPlayerMedals.ToString();
		
		BroadcastMessage("UIActive", true, SendMessageOptions.DontRequireReceiver);
		
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.BounceIn;
		ts.duration = 0.5f;
		ts.Play(true);
		HideUIs(true);
	}
	
	void SetLeagueBurst()
	{
		foreach(GameObject burst in LeagueBursts)
		{
			burst.SetActive(false);
		}
		
		// One burst per division, indexed by the current division.
		LeagueBursts[LeaderboardDivisionManager.GetDivisionIndex()].SetActive(true);
	}
	
	/// <summary>
	/// Divisions in a row that share an icon form a group, and each group's last division writes
	/// the running size total to the next label, e.g. sizes 10 and 20 with icon A, then 50 with
	/// icon B, give 30 and 80. Groups beyond the label count are skipped.
	/// </summary>
	void SetTopLabels()
	{
		int topLabelIndex = -1;
		GameObject curIcon = null;
		int summation = 0;
		LeaderboardDivisionManager.Division[] divisions = LeaderboardDivisionManager.GetDivisionList();
		for(int i = 0; i < divisions.Length; ++i)
		{
			if (curIcon == null || divisions[i].IconPrefab != curIcon)
			{
				curIcon = divisions[i].IconPrefab;
			}
			
			summation += divisions[i].DivisionSize;
			
			if(i+1 == divisions.Length ||
				divisions[i+1].IconPrefab != divisions[i].IconPrefab)
			{
				topLabelIndex++;
				if (topLabelIndex < TopLabels.Count)
				{
					TopLabels[topLabelIndex].text = Localization.instance.Get("DivisionRange").Replace("%s", summation.ToString());
				}
			}
		}
	}
	
	protected void HideUIs(bool on)
	{
		foreach(GameObject ui in UIsToHide)
		{
			ui.BroadcastMessage( "SetHidden", on, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnClose()
	{
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.EaseOut;
		ts.duration = 0.25f;
		ts.Play(false);
		
		// The delay matches the tween duration, so the panel is deactivated only after it has
		// shrunk.
		Invoke("CloseUI", 0.25f);
	}
	
	protected void CloseUI()
	{
		if (leagueIconObj != null)
		{
			Destroy(leagueIconObj);
		}
		leagueIconObj = null;
		HideUIs(false);
		gameObject.SetActive(false);
	}
}
