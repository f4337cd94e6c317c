/*
 * Maps the local player's zero-based rank on the "Medals" global leaderboard to a configured
 * division. Divisions cover consecutive runs of DivisionSize ranks in order, and ranks past the
 * total fall into the last one. After loading, it refetches the rank when the stored update time
 * is over an hour old. It then compares the division index with the saved one and opens the league
 * panel, logging a promotion or demotion.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class LeaderboardDivisionManager : MonoBehaviour, ISerializable
{
    [Serializable]
    public class Division
    {
        public int DivisionSize;
        public ModifyCurrencyParam BattleCost;
        public ModifyCurrencyParam[] BattleReward;
        public GameObject IconPrefab;
        public string DivisionString;
    }

    private int localPlayerIndex = -1;
    private DateTime lastUpdated;
    private static LeaderboardDivisionManager instance = null;
    /// <summary>
    /// The large default makes the first division found count as a promotion when no saved value
    /// was loaded.
    /// </summary>
    private int currentDivision = 9999999;

    public Division[] Divisions;

    void Awake()
    {
        instance = this;
        lastUpdated = DateTime.MinValue;
    }

	void Start () 
    {
	}

	private void LoadComplete()
	{
		// The rank fetch starts another division check of its own once it returns.
		if (IsEnabled && UberNet.UtcNow > lastUpdated.AddHours(1))
		{
			StartCoroutine(UpdateLeaderboardStatus());
		}

		StartCoroutine(CheckDivisionChange());
	}

	bool bCheckingDivisionChange = false;
	IEnumerator CheckDivisionChange()
	{
		// Only one check waits at a time; a call made while one is waiting returns at once.
		if( !bCheckingDivisionChange )
		{
			bCheckingDivisionChange = true;

			DailyRewardManager drm = GameObject.Find("Player").GetComponent<DailyRewardManager>();
			// Waits frame by frame until the game is in NORMAL mode and no confirm, blocking or
			// daily reward dialog is showing.
			while( PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL ||
			      PanelConfirmDialog.IsOpen() || PanelBlockingDialog.IsOpen() || drm.DRUI.gameObject.activeSelf )
			{	
				yield return 0;
			}

			bCheckingDivisionChange = false;

			Division newDivision = GetDivision();
			int divisionIndex = System.Array.FindIndex(Divisions, d => d == newDivision);
			// The index is -1 when no division is known, as when the manager is disabled or the
			// rank was never fetched.
			if( divisionIndex != -1 )
			{
				if( !TutorialManager.instance.IsOnRails() )
				{
					// A lower index is logged as a promotion.
					if( divisionIndex < currentDivision )
					{
						PanelLeague.OpenPanel();
						ExperienceUI.UpdateLeagueIcon();
						UberNet.PutEventExternal("LeaderboardDivision.Promotion." + divisionIndex);
					}
					else if( divisionIndex > currentDivision )
					{
						PanelLeague.OpenPanel();
						ExperienceUI.UpdateLeagueIcon();
						UberNet.PutEventExternal("LeaderboardDivision.Demotion." + divisionIndex);
					}
				}
				// Stored even on rails, so a change during the tutorial is never announced later.
				currentDivision = divisionIndex;
			}
		}
	}

    IEnumerator UpdateLeaderboardStatus()
    {
        var entries = new List<UberNet.LeaderboardEntryData>();
        yield return StartCoroutine(UberNet.GetGlobalLeaderboard("Medals", entries, 0, UberNet.GetUberId(), 1));
		// Only one entry is requested around the player, and the rank is taken only if that entry
		// is the player.
		if(entries.Count == 1 && entries[0].Id == UberNet.GetUberId())
        {
            localPlayerIndex = entries[0].index;
        }
		StartCoroutine(CheckDivisionChange());
    }

    public static Division GetDivision(int playerIndex)
    {
        if (!IsEnabled || playerIndex < 0)
        {
            return null;
        }

        // Sizes are consumed in order. With sizes 10, 50, 200, index 35 leaves 25 after the first
        // and -25 after the second, giving the second division.
        foreach (Division d in instance.Divisions)
        {
            playerIndex -= d.DivisionSize;
            if (playerIndex < 0)
            {
                return d;
            }
        }

        return instance.Divisions[instance.Divisions.Length - 1];
    }

    public static Division[] GetDivisionList()
    {
        return instance.Divisions;
    }

    public static Division GetDivision() 
    {
        if (!IsEnabled || instance.localPlayerIndex < 0)
        {
            return null; 
        }

        return GetDivision(instance.localPlayerIndex); 
    }

    public static int GetRankIndex() 
    {
        return instance == null ? -1 : instance.localPlayerIndex; 
    }

    public static int GetDivisionIndex(int rankIndex)
    {
        Division div = GetDivision(rankIndex);
        return System.Array.FindIndex(instance.Divisions, d => d == div);
    }

    public static int GetDivisionIndex() 
    {
        Division div = GetDivision();
        return System.Array.FindIndex(instance.Divisions, d => d == div); 
    }

    public static bool IsEnabled
    {
        get { return instance != null && instance.enabled; }
    }
    
    public static string[] GetDivisionNameList()
    {
        string[] retVal = new string[instance.Divisions.Length];
        for (int i = 0; i < instance.Divisions.Length; i++)
        {
            retVal[i] = "DivisionName" + i;
        }
        return retVal;
    }

    public static string GetDivisionName(int index)
    {
        return "DivisionName" + index;
    }

    public static string GetDivisionNameString()
    {
        return Localization.instance.Get(GetDivisionName(GetDivisionIndex()));
    }

    public static string GetDivisionString() { return GetDivision().DivisionString; }
    public static string GetDivisionString(int rankIndex) { return GetDivision(rankIndex).DivisionString; }

    public static void GetDivisionBounds(int division, out int min, out int max)
    {
        min = 0;
        max = 1000000000;

        // Out-of-range divisions get the full 0 to 1000000000 span. Division equal to Length is
        // accepted: min becomes the sum of all sizes and max stays 1000000000. With sizes 10, 50,
        // 200, division 1 gives 10 to 59.
        if (division < 0 || division > instance.Divisions.Length)
        {
            return;
        }

        int i = 0;  
        for (; i < division; i++)
        {
            min += instance.Divisions[i].DivisionSize;
        }

        if (i < instance.Divisions.Length)
        {
            max = (min + instance.Divisions[i].DivisionSize) - 1;
        }
    }

    public bool Serialize(ISerializeContext ctx)
    {
        // Only the last seen division persists, and missing data is not treated as an error.
        ctx.SerializeValue("div", ref currentDivision, true);
        return true;
    }

    public string SerializedName{ get { return "LeaderboardDivisionMgr"; } }
    public bool SerializedDataMissingIsError{ get { return false; } }
    public bool CanSerializeOut{ get { return true; } }
} // End of class LeaderboardDivisionManager
