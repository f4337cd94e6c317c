/*
 * Describes one card: its category, rarity, localized texts, UI prefabs, trade flags, level
 * requirement, experience value and purchase costs. Static tables convert category and rarity
 * values into short names, icon names and codes by integer value. The color and sprite getters
 * read matching arrays on the Player's CardInventory, so those arrays must follow the same enum
 * order.
 */
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum eCardCategory
    {
		C_DEFENSE				= 0,
		C_STRUCTURE				= 1,
		C_SUPERWEAPON			= 2,
		C_TECH					= 3,
		C_PLUSH					= 4,
		C_BEAST					= 5,
		C_ECON					= 6,
        C_ACTIVEDEFENSE         = 7,
		C_ALL					= 8,
		C_BLANK					= 9,
		// older category set, still ranked by DraggableCardHandUI.CardSort
		C_MONSTER, C_SPELL, C_SPECIAL, C_EXPAND, C_FORMATION, C_WEAPON, C_ENCHANT,
		/// <summary>
		/// C_COUNT comes after every other member, so its value, 17, is the number of categories
		/// before it.
		/// </summary>
		C_COUNT
    };

    /// <summary>
    /// Category lists used as menus. Each list starts with C_ALL, and BaseCategories holds C_BLANK
    /// twice.
    /// </summary>
    public static eCardCategory[] BaseCategories = {
        eCardCategory.C_ALL,
        eCardCategory.C_BLANK,
        eCardCategory.C_STRUCTURE,
        eCardCategory.C_DEFENSE,
        eCardCategory.C_ECON,
        eCardCategory.C_BLANK,
        eCardCategory.C_TECH,
        eCardCategory.C_BEAST,
        eCardCategory.C_PLUSH,
        eCardCategory.C_SUPERWEAPON
    };


    public static eCardCategory[] AttackCategories = {
        eCardCategory.C_ALL,
        eCardCategory.C_TECH,
        eCardCategory.C_BEAST,
        eCardCategory.C_PLUSH,
        eCardCategory.C_SUPERWEAPON
    };

    public static eCardCategory[] DefenseCategories = {
        eCardCategory.C_ALL,
        eCardCategory.C_ACTIVEDEFENSE
    };

    public static eCardCategory[] AllCategories = {
        eCardCategory.C_ALL,
        eCardCategory.C_TECH,
        eCardCategory.C_BEAST,
        eCardCategory.C_PLUSH,
        eCardCategory.C_SUPERWEAPON,
        eCardCategory.C_STRUCTURE,
        eCardCategory.C_DEFENSE,
        eCardCategory.C_ECON,
    };

	/// <summary>
	/// Indexed by the category's integer value, so entries line up with C_DEFENSE through C_ALL;
	/// for example, C_ECON (6) gives "ECON". Categories after C_ALL have no entry.
	/// </summary>
	[EnumArrayAttr(typeof(eCardCategory))]
	static string[] CategoryNames = {
		"DEF",		"BLDG",		"ABIL",	"TECH",	"PLUSH",	"BEAST",	"ECON",		"ADEF",			"ALL"
	};

	/// <summary>
	/// Uses the same indexing for icon names: C_ECON gives "CatTicket", and both C_SUPERWEAPON and
	/// C_ACTIVEDEFENSE give "CatSuper".
	/// </summary>
	[EnumArrayAttr(typeof(eCardCategory))]
	static string[] CategoryIconName = {
		"CatDefense",    "CatBuild",    "CatSuper",     "CatTech",  "CatPlush",    "CatBeast",       "CatTicket",     "CatSuper",  "CatAll"
	};

    public enum eCardRarity
    {
		R_UNIT1	= 0,
		R_UNIT2,
		R_UNIT3,
		R_UNIT4,
		R_UNIT5,
		R_COMMON,
		R_UNCOMMON,
		R_LIMITED,
		R_RARE,
		R_AWESOME,
		R_NONE,
        R_SUPERUNIT,

        //These cards aren't meant to ever generally appear in a deck, so they're special.
        R_TOYRUSHTEAM,
        R_DRAVARIO,
        R_UBERTEAM,
        R_SPECIALTHANKS,

        R_ENVTHEME1,
        R_ENVTHEME2,
        R_ENVTHEME3,
        R_ENVTHEME4,
        R_ENVTHEME5,

        R_MASTERY1,
        R_MASTERY2,
        R_MASTERY3,

        R_SPECIALDEF1,
        R_ACTIVEDEF1,

        R_CURRENCY1,
        R_CURRENCY2,
        R_CURRENCY3,

        R_SUPERTOYGRANT,

		R_MAX,
    }

	/// <summary>
	/// Holds one code per rarity, 30 in all, matching every member before R_MAX; for example,
	/// R_AWESOME (9) gives "5" and R_MASTERY2 gives "M2".
	/// </summary>
	[EnumArrayAttr(typeof(eCardRarity))]
	static string[] RarityCode = {
		"1",	"2",	"3",	"4",	"5",	"1",	"2",	"3",	"4",	"5",	"1", "5", "TR", "TP", "U", "ST", "1", "2", "3", "4", "5", "M1", "M2", "M3", "1", "A", "1", "2", "3", "ST"
	};

    public bool bIsTransient = false;
    /// <summary>
    /// Without a CardNameLocKey, the name comes from the key "CardInfo" plus the object name plus
    /// "Name". Description and duration always use this pattern, with "Desc" and "Dur".
    /// </summary>
    public string CardName { get { return CardNameLocKey == string.Empty ? Localization.instance.Get( "CardInfo" + this.name + "Name" ) : Localization.instance.Get( CardNameLocKey ); } }
    public string CardDescription { get { return Localization.instance.Get("CardInfo" + this.name + "Desc"); } }
    public string CardDuration { get { return Localization.instance.Get( "CardInfo" + this.name + "Dur" ); } }
    public string CardNameLocKey = "";
    public string CardLevel;
    public GameObject HandUIPrefab;
    public GameObject PlacementUIPrefab;
    public GameObject SpawnDeckUIPrefab;
    public GameObject HandUIObj;
    public GameObject PlacementUIObj;
    public string CardImageName = null;
    public int SpecialSortValue = 0;
    public bool bCannotTrade = false;
    public bool bCannotEat;
    public int requiresPlayerLevel = 0;
    public bool MeetsLevelRequirement { get { 
            // Met when the player's level reaches requiresPlayerLevel, and always met in replay
            // and defending modes.
            return requiresPlayerLevel <= ExperienceManager.Level ||
                   PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY ||
                   PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING; } }

    public bool HideFromCatalog = false;

	//Can override, only matters for the super units.
	public int SuperExpOverride = 0;

    public eCardRarity CardRarity;
    public eCardCategory CardCategory;
    public UnitInfo.eUnitCategory UnitCategory;

    /// <summary>
    /// A positive SuperExpOverride wins outright; otherwise the rarity decides. For example, R_RARE
    /// gives 300, while unlisted rarities such as R_SUPERUNIT and the mastery ones give 0.
    /// </summary>
    public int ExpValue { get
    {
            //Super exp override.
           	if( SuperExpOverride > 0 )
				return SuperExpOverride;

            //Otherwise, use generic values.
            switch( CardRarity )
			{
			    case eCardRarity.R_NONE: return 3;
			    case eCardRarity.R_UNIT1: return 3;
			    case eCardRarity.R_UNIT2: return 10;
			    case eCardRarity.R_UNIT3: return 20;
			    case eCardRarity.R_UNIT4: return 30;
			    case eCardRarity.R_UNIT5: return 50;
			    case eCardRarity.R_COMMON: return 100;
			    case eCardRarity.R_UNCOMMON: return 150;
			    case eCardRarity.R_LIMITED: return 200;
			    case eCardRarity.R_RARE: return 300;
			    case eCardRarity.R_AWESOME: return 500;
			    case eCardRarity.R_ENVTHEME1: return 100;
			    case eCardRarity.R_ENVTHEME2: return 150;
			    case eCardRarity.R_ENVTHEME3: return 200;
			    case eCardRarity.R_ENVTHEME4: return 300;
			    case eCardRarity.R_ENVTHEME5: return 500;
                case eCardRarity.R_SPECIALDEF1: return 50;
                case eCardRarity.R_ACTIVEDEF1: return 50;
                case eCardRarity.R_CURRENCY1: return 100;
                case eCardRarity.R_CURRENCY2: return 150;
                case eCardRarity.R_CURRENCY3: return 200;
                case eCardRarity.R_SUPERTOYGRANT: return 1000;
			    default: return 0;
			}
        }
    }

    public ModifyCurrencyParam DirectPurchaseCost;
    public ModifyCurrencyParam GiftPurchaseCost;
    public string GiftGiver;

    //STATICS

	public static string GetCategoryName(eCardCategory cat)
	{
		// Indexed by the category's integer value, so only categories up to C_ALL have a name.
		return CategoryNames[(int)cat];
	}

    public static string GetCategoryDisplayName(eCardCategory cat)
    {
        // The localization key is the enum member's own name, such as "C_TECH".
        return Localization.instance.Get(cat.ToString());
    }
	
	public static string GetCategoryIconName(eCardCategory cat)
	{
		return CategoryIconName[(int)cat];
	}
	
    public static string GetRarityCode(eCardRarity rar)
    {
		// The "ST" code is shown as its localized text; every other code is returned as it is.
		if(RarityCode[(int)rar] == "ST")
			return Localization.instance.Get( "ST" );
		return RarityCode[(int)rar];
    }

    public static Color GetRarityColor(eCardRarity rar)
    {
        // Each color getter looks up Player on every call and indexes a CardInventory array by the
        // enum's integer value.
        return( 
           GameObject.Find( "Player" ).GetComponent< CardInventory >().RarityColor[ ( int )rar ]
        );
    }
	
	public static Color GetBGColor(eCardRarity rar)
	{
		return( 
	       GameObject.Find( "Player" ).GetComponent< CardInventory >().CardBGColor[ ( int )rar ]
	    );
	}
	
	public static Color GetFoilColor(eCardRarity rar)
	{
		return( 
	       GameObject.Find( "Player" ).GetComponent< CardInventory >().CardFoilColor[ ( int )rar ]
	    );
	}
	
	public static Color GetTextColor(eCardRarity rar)
	{
		return( 
	       GameObject.Find( "Player" ).GetComponent< CardInventory >().CardTextColor[ ( int )rar ]
	    );
	}

    public static Color GetRarityTextColor(eCardRarity rar)
    {
        return ( 
           GameObject.Find( "Player" ).GetComponent< CardInventory >().CardRarityTextColor[ ( int )rar ]
        );
    }

    /// <summary>
    /// Uses the same lookup for the rarity background sprite name.
    /// </summary>
    public static string GetRarityBGSpriteName(eCardRarity rar)
    {
        return ( 
           GameObject.Find( "Player" ).GetComponent< CardInventory >().CardRarityBGSpriteName[ ( int )rar ]
        );
    }

	public static Color GetCategoryColor(eCardCategory cat)
	{
		return( 
	       GameObject.Find( "Player" ).GetComponent< CardInventory >().CardCategoryColor[ ( int )cat ]
	    );
	}

    //STATICS END
}
