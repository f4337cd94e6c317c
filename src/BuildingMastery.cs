/*
 * Tracks units whose free cards unlock as a player stat grows. Each MasteryInfo takes its stat
 * from the first level's unit, counts the levels reached and adds the unlocked cards. The building
 * adds cards only once it is built, and offers its mastery button only in normal mode and outside
 * edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingMastery : MonoBehaviour 
{
	[System.Serializable]
	public class MasteryInfo
	{
		[System.Serializable]
		public class LevelInfo
		{
			public CardSpawnUnit FreeUnitCard;
			public int RequiredStatVal;
		}
		
		public List<LevelInfo> levels;
		public GameObject ModelPrefab;
		
		/// <summary>
		/// Reads levels[0], so levels must not be empty.
		/// </summary>
		public GameStat.EStats SpawnStat { 
			get {
				return levels[0].FreeUnitCard.SpawnPrefab.GetComponent<UnitInfo>().SpawnStat;
			}
		}
		
		public CardInfo NextFreeCard
		{
			get
			{
				int curLevel = CurrentLevel;
				// Once every level is reached, the last level's card is reused, e.g. with three
				// levels all met CurrentLevel is 3 and levels[2] is used.
				if (curLevel >= levels.Count)
				{
					curLevel = levels.Count - 1;
				}
				
				return levels[curLevel].FreeUnitCard.Info;
			}
		}
		
		public void AddFreeCards( List<CardInfo> cards )
		{
			foreach ( LevelInfo level in levels )
			{
				// Each level is checked on its own, unlike CurrentLevel, which stops at the first
				// unmet level; with requirements 10 then 5 and a stat of 7, CurrentLevel is 0 but
				// the second card is still added.
				if ( level.RequiredStatVal <= StatValue )
					cards.Add( level.FreeUnitCard.Info );
			}
		}
		
		public int CurrentLevel
		{
			get
			{
				int curLevel = 0;
				while ( curLevel < levels.Count )	{
					if ( levels[curLevel].RequiredStatVal > StatValue ) {
						break;
					}
					curLevel++;
				}
				return curLevel;
			}
		}

		public int StatValue
		{
			get 
			{ 
				// The stat value is cast to int, which drops any fractional part.
				return (int)StatManager.GetStatValueStatic( SpawnStat );
			}
		}
	}

	public UnitInfo.eUnitCategory UnitCategory;
	public GameObject ButtonPrefabShowUI;
	public List<MasteryInfo> MasteryUnits;

	public void AddFreeCards( List<CardInfo> cards )
	{
		if (!GetComponent<BuildingInfo>().bIsBuilt) {
			return;
		}

		foreach( MasteryInfo info in MasteryUnits ) 
		{
			info.AddFreeCards( cards );
		}
	}

	void CallForButtons(BuildingPieMenu bpm)
	{
		GameObject cToggle = GameObject.Find("ConstructionToggle");
		// With no ConstructionToggle object, the code acts as if edit mode is off.
		if(cToggle != null){
			ConstructionToggle toggle = cToggle.GetComponent<ConstructionToggle>();
			if(toggle.IsEditMode())
				return;
		}

		if(GetComponent<BuildingInfo>().bIsBuilt && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
			bpm.RecievePieMenuButtons(ButtonPrefabShowUI);
	}
	void OnOpenMasteryUI(GameObject obj)
	{
		PanelMastery.OpenStatic(this);
	}

}
