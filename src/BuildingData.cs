/*
 * Per-level build and upgrade data for a building, indexed by upgrade level: entry 0 describes the
 * initial construction, and entry N+1 describes the upgrade that follows level N. The Next*
 * properties read the BuildingUpgrade component's CurrentLevel and look one entry ahead. They
 * return null or zero once no further entry exists. Placement limits and audio cues are also held
 * here for other code to read.
 */
using UnityEngine;

/// <summary>
/// stores the building data of the current defending building object
/// </summary>
public class BuildingData : MonoBehaviour 
{
	public enum eBuildData
    {
        LEVEL_0,
        LEVEL_1,
        LEVEL_2,
        LEVEL_3,
        LEVEL_4,
        LEVEL_5,
        LEVEL_6,
        LEVEL_7,
        LEVEL_8,
        LEVEL_9,
        MAX
    }
	
	[EnumArrayAttr(typeof(eBuildData))]
	public UpgradeData[] DataInfo;
	
	private BuildingUpgrade internalUpgradeComponent;
	public BuildingUpgrade UpgradeComponent
	{
		get
		{
			if(internalUpgradeComponent == null)
			{
				internalUpgradeComponent = GetComponent<BuildingUpgrade>();
			}
			
			return internalUpgradeComponent;
		}
		
	}
	public ModifyCurrencyParam[] InitialBuildCost
	{
		get{ return DataInfo[0].BuildCost; }
	}
	
	public ModifyCurrencyParam[] NextBuildCost
	{
		get{
			// With four entries and CurrentLevel 3, 3 + 1 >= 4, so null is returned; at level 2
			// the cost of entry 3 is returned.
			if( UpgradeComponent.CurrentLevel + 1 >= DataInfo.Length)
			{
				return null;
			}
			else
			{	
				return DataInfo[UpgradeComponent.CurrentLevel + 1].BuildCost; 
			}
		}
	}
	
	public float NextBuildTime
	{
		get{
			if( UpgradeComponent.CurrentLevel + 1 >= DataInfo.Length)
			{
				return 0.0f;
			}
			else
			{	
				return DataInfo[UpgradeComponent.CurrentLevel + 1].BuildTime; 
			}
		}
	}
	
	public BuildingPrereq[] NextUpgradePrereqs
	{
		get
		{
			if( UpgradeComponent.CurrentLevel + 1 >= DataInfo.Length)
			{
				return null;
			}
			else
			{	
				return DataInfo[UpgradeComponent.CurrentLevel + 1].UpgradePrereqs; 
			}
		}
	}
	
	public float ConstructionTime
	{
		get{ return DataInfo[0].BuildTime; }
	}
	
	// Building Placement Info
    [System.Serializable]
    public class BuildingQuantityPrereq
    {
	    public int		MaxBuildings = -1;
		public BuildingPrereq[] Prereqs;
	}
    public BuildingQuantityPrereq[] PlacementPrereqs;

	// Tower Upgrade Info	
	[System.Serializable]
	public class UpgradeData
	{		
		public float		BuildTime;
		public BuildingPrereq[] UpgradePrereqs;
		
		[MultiResourceAttr]
		public ModifyCurrencyParam[] BuildCost;
    } 
	
	
	//Building Audio
	[AudioCueRefAttr]
	public AudioCue StartBuildCue;
	[AudioCueRefAttr]
	public AudioCue FinishBuildCue;
	[AudioCueRefAttr]
	public AudioCue MoveCue;

	
	/// <summary>
	/// Caches the component early, and the UpgradeComponent getter fetches it again whenever the
	/// cache is null.
	/// </summary>
	void Awake() 
	{
		internalUpgradeComponent = GetComponent<BuildingUpgrade>();
	}
	
	void Start ()
	{
		
	}
	
	/// <summary>
	/// Entry 0 is the initial build, so an array of N entries gives N - 1 upgrade levels.
	/// </summary>
	public int GetNumLevels()
	{
		return DataInfo.Length - 1;
	}

}
