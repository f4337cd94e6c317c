/*
 * Reports the building's card storage capacity for its upgrade level to the player object through
 * ModifyCardStorage messages, and only in normal game mode. Amount is indexed by level, and
 * indexes past its end fall back to the last entry. The first entry is reported on start if there
 * is no BuildingUpgrade, and again when the component is disabled. The component also adds a CARDS
 * row to the upgrade info popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardStorage : MonoBehaviour
{
    public int[] Amount;

    GameObject PlayerObj = null;

    //[HideInInspector] - can't hide public variables for prefab inspector, so save some time by just calling internal function
    public int CurrentAmount
    {
        get
        {
            if ( UpgradeComponent != null )
            {
                // The index is clamped to the last entry: with 3 amounts, level 5 reads Amount[2].
                return Amount[ Mathf.Min( UpgradeComponent.CurrentLevel, Amount.Length - 1 ) ];
            }
            else
            {
                return Amount[ 0 ];
            }
        }
    }

    [HideInInspector]
    public int TotalMaxAmount
    {
        get
        {
            if ( UpgradeComponent != null )
            {
                // Mathf.Min with a single value returns that value, so this is always the last
                // entry.
                return Amount[ Mathf.Min( Amount.Length - 1 ) ];
            }
            else
            {
                return Amount[ 0 ];
            }
        }
    }

    [HideInInspector]
    public int NextAmount
    {
        get
        {
            if ( UpgradeComponent != null )
            {
                // At the last entry, the next amount equals the current one.
                return Amount[ Mathf.Min( UpgradeComponent.CurrentLevel + 1, Amount.Length - 1 ) ];
            }
            else
            {
                return Amount[ 0 ];
            }
        }
    }
    
    BuildingUpgrade UpgradeComponent;

    void Awake()
    {
        PlayerObj = GameObject.Find( "Player" );
        UpgradeComponent = GetComponent<BuildingUpgrade>();
    }

	// Use this for initialization
	void Start ()
    {
        ModStorage( CurrentAmount );
	}

    void OnDisable()
    {
        ModStorage( Amount[ 0 ] );
    }

    void SetBuildingLevel( int NewLevel )
    {
        if ( enabled == false )
        {
            return;
        }

        if ( NewLevel >= Amount.Length )
        {
            return;
        }

        // Level 0 is skipped because Start has already reported the current amount.
        if ( NewLevel == 0 )
        {
            return;
        }

        int amount = Amount[ NewLevel ];

        ModStorage( amount );
    }

    void ModStorage( int value )
    {
        if ( PlayerObj != null && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL )
        {
            PlayerObj.BroadcastMessage( "ModifyCardStorage", value );
        }
    }

    void GetUpgradeInfos( List<BuildingUpgrade.BuildingUpgradeInfo> infos )
    {
        if ( UpgradeComponent != null && !UpgradeComponent.IsAtMaxLevel() )
        {
            // Shows the gain from the next upgrade: with amounts {10, 20, 35} at level 1, the row
            // reads "+15".
            infos.Add( new BuildingUpgrade.BuildingUpgradeInfo( BuildingUpgrade.UpgradeInfoTypes.CARDS, "+" + ( NextAmount - CurrentAmount ) ) );
        }
    }
}
