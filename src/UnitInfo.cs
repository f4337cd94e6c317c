/*
 * Holds per-unit spawn data: category, stats to report, spawn sound, primary weapon and a spawn
 * index. On Start it plays the spawn cue, unless that was turned off through the AllowSpawnSound
 * message, and requests a spawn index from AttackingArmyManager once. ReportSpawnToStats sends the
 * spawn counts to StatManager in attacking mode.
 */
using UnityEngine;

public class UnitInfo : MonoBehaviour
{
    public enum eUnitCategory
    {
        CAT_TECH = 0,
        CAT_PLUSH,
        CAT_BEAST,
        CAT_NONE,
        CAT_ALL,
    };

    public eUnitCategory UnitCategory;

    public GameStat.EStats SpawnStat;

    [AudioCueRefAttr]
    public AudioCue SpawnCue = null;
    public float SpawnTime = 1.0f;

    public WeaponBase PrimaryWeapon;

    public int SpawnedIndex = -1;

    // The option to turn off spawn sound is to prevent massive amounts of sound stacking up during unit machine
    private bool bAllowSpawnSound = true;

    /// <summary>
    /// Only the three real categories map to a stat; CAT_NONE, CAT_ALL and anything else return
    /// INVALID.
    /// </summary>
    static public GameStat.EStats GetSpawnStatForCategory(eUnitCategory unitCategory)
    {
        GameStat.EStats getStat;

        switch(unitCategory)
        {
        case eUnitCategory.CAT_TECH:
            getStat = GameStat.EStats.TechUnitsSpawned;
            break;
        case eUnitCategory.CAT_PLUSH:
            getStat = GameStat.EStats.PlushUnitsSpawned;
            break;
        case eUnitCategory.CAT_BEAST:
            getStat = GameStat.EStats.BeastUnitsSpawned;
            break;
        default:
            getStat = GameStat.EStats.INVALID;
            break;
        }

        return getStat;
    }

    public GameStat.EStats SpawnCategoryStat
    {
        get { return GetSpawnStatForCategory( UnitCategory ); }
    }

    void Start()
    {
        if (  (SpawnCue != null) && (bAllowSpawnSound) )
        {
            SpawnCue.Play( );
        }

        SetSpawnedIndex();
    } //..Start( )

    /// <summary>
    /// -1 means no index has been assigned. The index is requested only once; later calls return
    /// the stored value.
    /// </summary>
    public int SetSpawnedIndex()
    {
        if (SpawnedIndex == -1)
        {
            AttackingArmyManager attackingArmyManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
            SpawnedIndex = attackingArmyManager.GetNextSpawnedIndex(this);
        }

        return SpawnedIndex;
    }

    private void AllowSpawnSound( bool bAllow )
    {
        bAllowSpawnSound = bAllow;
    }

    public float GetWeaponDamage( int level )
    {
        // The level indexes DamageLevels directly, so it must be inside that array's range.
        return PrimaryWeapon.DamageLevels[level];
    }

    public void ReportSpawnToStats()
    {
        //if we should log MP stats and this isn't an npc attack, log it
        if (!GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().IsNPCAttack())
        {
            StatManager.StatEventStatic(GameStat.EStats.MPToysSpawned, 1.0, PlayerManager.EGameMode.ATTACKING);
        }

        StatManager.StatEventStatic( GameStat.EStats.UnitsBuilt, 1.0, PlayerManager.EGameMode.ATTACKING );
        StatManager.StatEventStatic( SpawnStat, 1.0, PlayerManager.EGameMode.ATTACKING );
        // For CAT_NONE or CAT_ALL this sends the INVALID stat.
        StatManager.StatEventStatic( SpawnCategoryStat, 1.0, PlayerManager.EGameMode.ATTACKING );
        
    }

};
