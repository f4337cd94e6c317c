/*
 * Models requirements a player must meet; the only kind is a building of a given type that is
 * built and has reached a level. BuildingPrereq stores that level as DisplayLevel, one higher than
 * the zero-based pLevel it compares, and its Eval scans the player's buildings for any match.
 */
using UnityEngine;

[System.Serializable]
public class GamePrereq
{
    public enum EPrereqType
    {
        BUILDING_CONSTRUCTED
    };

    public EPrereqType prereqType;
    
	protected GamePrereq(EPrereqType inType)
    {
        prereqType = inType;
    }

    public virtual bool Eval(PlayerManager manager, GameObject source)
    {
		// The base requirement is never met; subclasses supply the real test.
		return false;
	}
}

[System.Serializable]
public class BuildingPrereq : GamePrereq
{
    public BuildingInfo.EBuildingPrereqType BuildingType;
    public int DisplayLevel;
    /// <summary>
    /// E.g. a constructor level of 2 stores DisplayLevel 3, and pLevel reads back 2.
    /// </summary>
    private int pLevel
    {
        get { return DisplayLevel - 1; }
        set { DisplayLevel = value + 1; }
    }

    public BuildingPrereq(BuildingInfo.EBuildingPrereqType inBuildingType, int inLevel) : base(EPrereqType.BUILDING_CONSTRUCTED)
    {
        BuildingType = inBuildingType;
        pLevel = inLevel;
    }

    public override bool Eval(PlayerManager manager, GameObject source)
    {
        foreach (GameObject u in manager.Buildings)
        {
            BuildingInfo buiding = u.GetComponent<BuildingInfo>();
            if (buiding != null && buiding.PrereqType == BuildingType)
            {
                BuildingUpgrade upgrade = u.GetComponent<BuildingUpgrade>();
                // Level 0 needs no upgrade component. Higher levels need one whose CurrentLevel is
                // at least pLevel, and the building must also be built.
                if (pLevel == 0 || (upgrade != null && upgrade.CurrentLevel >= pLevel))
                {
                    if (buiding.bIsBuilt)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
