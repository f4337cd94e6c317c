/*
 * Draws one leaderboard row and flips it between two faces with rotation tweens. Data arrives
 * through SetLeaderboardData or through UpdatedData matching this row's index, or is cleared by
 * SetWaitingForData. Each path ends in Redraw, which resets the flip, rebuilds the league icon and
 * fills the labels or placeholders. Clicking a flippable row turns one face away, then the other
 * in, and tells sibling rows to flip back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LeaderboardElement : MonoBehaviour {
	public UILabel[] RankLabel;
	public UILabel ValueLabel;
	public UILabel DisplayNameLabel;
	
	public TweenRotation PrimaryTween;
	public TweenRotation SecondaryTween;
	
	public GameObject LeagueLoc;//where the icon will be anchored to 
	private GameObject leagueIcon;//the instantiated icon 
	
	private UberNet.LeaderboardEntryData data;
	
	private List<UberNet.LeaderboardEntryData> entries;//the return data from the leaderboard which should be 1 if the player is in it 

	private bool bIsSecondary;
	private bool bCanHaveSecondary=false;
	
	/// <summary>
	/// A value of -1 marks a row that has no index yet, and UpdatedData ignores such rows.
	/// </summary>
	private int index = -1;

	private System.Collections.IEnumerator SetLeagueBadge( string playerId )
	{
		if(data.leaderboardType == PanelLeaderboard.LeaderboardType.MYCLAN)
		{
			entries = new List<UberNet.LeaderboardEntryData>();
			// For clan boards, the league comes from the player's rank on the global Medals board,
			// so a one-entry lookup for that player is made.
			yield return StartCoroutine(UberNet.GetGlobalLeaderboard("Medals",entries,0,playerId,1));

			// The rank is replaced only when exactly that player came back.
			if(entries.Count == 1 && entries[0].Id == playerId)
			{
				data.rank = entries[0].index;
			}
		}
		
		// Redraws again so the icon reflects any rank found above.
		Redraw();
	}
	
	public void SetLeaderboardData(UberNet.LeaderboardEntryData newData, bool bPlayers)
	{
		bCanHaveSecondary = bPlayers;
		data = newData;

		data.DisplayName = ProfanityFilter.FilterText(data.DisplayName);

		StartCoroutine( SetLeagueBadge( data.Id ));

		index = data.index;
		Redraw();
	}
	
	private void SetWaitingForData(int newIndex)
	{
		bCanHaveSecondary = false;
		
		data = null;
		
		index = newIndex;
		Redraw();
	}
	
	private void UpdatedData(SortedList<int, UberNet.LeaderboardEntryData> newData)
	{
		if (index == -1)
			return;
			
		if (newData.ContainsKey(index))
		{
			SetLeaderboardData(newData[index], bCanHaveSecondary);
		}
	}
	
	private void SetIsPlayers(bool bIsPlayer)
	{
		bCanHaveSecondary = bIsPlayer;
	}
	
	private void Redraw()
	{		
		bIsSecondary = false;
		ResetRotations();
		// Removing the old icon first keeps a single icon across redraws.
		DestroyIcon(); //destroy the old icon

		if(data == null)//no data found for this element
		{
			DisplayNameLabel.text = Localization.instance.Get( "DefaultLeaderboardName");
			string rankString = Localization.instance.Get("DefaultLeaderboardRank");

			Array.ForEach(RankLabel, rl => rl.text = rankString);
			
			ValueLabel.text = Localization.instance.Get("DefaultLeaderboardValue");
		}
		else
		{			
			DisplayNameLabel.text = data.DisplayName;
			
			// The index is zero-based, so index 0 shows rank 1.
			Array.ForEach(RankLabel, rl => rl.text = (data.index + 1).ToString());
			
			ValueLabel.text = data.Value.ToString();
			
			// Global clan rows get no league icon.
			if(data.leaderboardType != PanelLeaderboard.LeaderboardType.GLOBALCLANS)
			{
				var division = LeaderboardDivisionManager.GetDivision(data.rank);
				if(division != null)
				{
					leagueIcon = NGUITools.AddChild(LeagueLoc,division.IconPrefab);
					if(leagueIcon != null)
						leagueIcon.BroadcastMessage("SetLeagueNumber",LeaderboardDivisionManager.GetDivisionString(data.rank));
				}
			}
			
		}
	}
	
	private void DestroyIcon() {
		if(leagueIcon != null) {
			Destroy(leagueIcon);
		}
	}
	
	private void ResetRotations()
	{
		CancelInvoke("StartPrimary");
		CancelInvoke("StartSecondary");
		
		PrimaryTween.Reset();
		SecondaryTween.Reset();
		
		PrimaryTween.enabled = false;
		SecondaryTween.enabled = false;
		
		PrimaryTween.transform.localRotation = Quaternion.identity;
		// The secondary face rests at its tween's end rotation while the primary rests at
		// identity, and OnClick plays each face from these positions.
		SecondaryTween.transform.localRotation = Quaternion.Euler(SecondaryTween.to);
	}
	
	private void SetToPrimary( LeaderboardElement e )
	{
		if(bIsSecondary && e != this)
		{
			OnClick();
		}
	}
	
	private void OnClick()
	{
		if(!bCanHaveSecondary)
		{
			return;
		}
		
		// Clears a half-finished flip from an earlier click so that its pending second step can't
		// fire.
		CancelInvoke("StartPrimary");
		CancelInvoke("StartSecondary");
		
		bIsSecondary = !bIsSecondary;		
		
		if (bIsSecondary)
		{
			PrimaryTween.Play(true);
			SecondaryTween.Play(false);

			// Siblings showing their secondary face flip back, and this row is excluded by the
			// check in SetToPrimary.
			transform.parent.BroadcastMessage("SetToPrimary", this);
		}
		else
		{
			PrimaryTween.Play(false);
			SecondaryTween.Play(true);
		}
		
		PrimaryTween.Reset();
		SecondaryTween.Reset();
		
		if (bIsSecondary)
		{
			PrimaryTween.Play(true);
			
			// The primary turns first, and the secondary turns back only after the primary's
			// duration, so only one face moves at a time.
			Invoke("StartSecondary", PrimaryTween.duration);
			
			SecondaryTween.enabled = false;
			SecondaryTween.transform.localRotation = Quaternion.Euler(SecondaryTween.to);
		}
		else
		{
			// Flipping back runs the other way: the secondary turns, then the primary returns
			// after the secondary's duration.
			Invoke("StartPrimary", SecondaryTween.duration);
			
        	SecondaryTween.Play(true);
			
			PrimaryTween.enabled = false;
			PrimaryTween.transform.localRotation = Quaternion.Euler(PrimaryTween.to);
		}
	}
	
	private void StartPrimary() {
		PrimaryTween.Play(false);
	}
	
	private void StartSecondary() {
		SecondaryTween.Play(false);
	}
	
	private void OnVisitClick()
	{
		if(data != null && !string.IsNullOrEmpty(data.Id))
		{
			GameObject.Find("Player").GetComponent<PlayerManager>().ObservePlayer(data.DisplayName, data.Id);
			
			SendMessageUpwards("OnClose");
		}
	}
}
