/*
 * Holds the configured product specs, indexed by ProductEnum, and turns purchased product ids into
 * in-game rewards. On Awake it adds an UberNet product manager and a Google Play manager to its
 * object and initializes each with the matching id from every spec. ApplyProduct finds the spec by
 * store or UberNet id and dispatches by product type to caps, booster cards or bundles. Ids not in
 * the specs are looked up in UberNet's purchasable items instead, and bundles apply each content
 * id in turn.
 */
using System.Collections.Generic;
using UnityEngine;

using IAP;

public class PurchaseableProductSpec : MonoBehaviour
{
	public enum ProductEnum
	{
		// bottlecaps
		CAPS00,
		CAPS01,
		CAPS02,
		CAPS03,
		CAPS04,
		CAPS05,
		
		CARDSUNITS01,
		CARDSUNITS02,
		CARDSUNITS03,
		CARDSDEFENSES01,
		CARDSDEFENSES02,
		CARDSDEFENSES03,
		
		CONVERSIONPACK01,
		CONVERSIONPACK02,
		CONVERSIONPACK03,
		CONVERSIONPACK04,
		CONVERSIONPACK05,
		CONVERSIONPACK06,
		MAX
	};

	public enum ProductType
	{
		NONE,
		CAPS,
		CARDS,
		BUNDLE
	};

	[System.Serializable]
	public class Spec
	{
		public string iOSProductID;
		public string AndroidProductID;
		public double Value;
		
		public string UberProductID;
		
		public string ProductID
		{
			get { return AndroidProductID; }
		}
	};
	
	/// <summary>
	/// Holds one entry per ProductEnum value in declaration order; GetSpec, GetType and
	/// ApplyProduct all treat an array index as that enum value.
	/// </summary>
	[EnumArrayAttr(typeof(ProductEnum))]
	public Spec[] specs;
	
	[HideInInspector]
	public IProductManager ProductManager;
	[HideInInspector]
	public UberNetProductManager UberProductManager;
	
	void Awake()
	{
		// So we can have a single PurchaseableProductSpec with different ProductManager behavior depeding on platform.
		CreateIAPManager();
	}
	
	void CreateIAPManager()
	{
		UberProductManager = gameObject.AddComponent<UberNetProductManager>();

		ProductManager = gameObject.AddComponent<GoogleProductManager>();
		string[] tks = new string[specs.Length];
		for ( int i = 0; i < specs.Length; ++i )
			tks[i] = specs[i].ProductID;

		ProductManager.Init(tks);
		
		string[] uberkeys = new string[specs.Length];
		for ( int i = 0; i < specs.Length; ++i )
			uberkeys[i] = specs[i].UberProductID;

		UberProductManager.Init(uberkeys);
	}
	
	public Spec GetSpec(ProductEnum e)
	{
		return specs[(int)e];
	}

	public ProductType GetType(ProductEnum e)
	{
		// Relies on the enum's declaration order: CAPS00 to CAPS05 are caps, the six card packs
		// are cards, the conversion packs are bundles, and MAX or beyond is NONE.
		if ( e <= ProductEnum.CAPS05 )
			return ProductType.CAPS;
		if ( e <= ProductEnum.CARDSDEFENSES03 )
			return ProductType.CARDS;
		if ( e <= ProductEnum.CONVERSIONPACK06 )
			return ProductType.BUNDLE;

		return ProductType.NONE;
	}

	public void ApplyProduct(string productId, string transactionId, bool startup = false, bool bAllowBundle = true)
	{
		// A spec matches on either its store id or its UberNet id, and the first match wins.
		int index = System.Array.FindIndex(specs, s => s.ProductID == productId || s.UberProductID == productId);
		
		if ( index != -1 )
		{
			switch (GetType((ProductEnum)index))
			{
				case ProductType.CAPS: ApplyCaps(specs[index]); break;
				case ProductType.CARDS: GameObject.Find("Player").GetComponent<UIPanelReferences>().BuyBoosterUI.GetComponent<PanelBuyBoosters>().ApplyProduct(productId,transactionId); break;
				case ProductType.BUNDLE: 
					// Bundle contents are applied with bAllowBundle false, so a bundle nested
					// inside a bundle is logged rather than applied, and recursion stops at one
					// level.
					if ( bAllowBundle )
						ApplyBundle(specs[index]); 
					else
						Debug.LogError("Bundle includes a bundle!  I'm not currently supporting this!  If you want to do this there needs to be something to check for circular bundle references.");
					break;
				default: break;
			}
		}
		else if ( UberNet.PurchasableItems.ContainsKey(productId) )
		{
			UberNet.PurchasableItem item = UberNet.PurchasableItems[productId];
			if ( item.ClassName == "BUNDLE" && item.BundleContents.Count > 0 )
			{
				Spec s = new Spec();
				s.UberProductID = productId;
				ApplyBundle(s);
			}
			else if ( item.ClassName == "CARDLIST" && item.BundleContents.Count > 0 )
			{
				List<string> cardList = new List<string>(item.BundleContents);
				GameObject.Find("Player").GetComponent<UIPanelReferences>().BuyBoosterUI.GetComponent<PanelBuyBoosters>().ApplyProductCardList(cardList);
			}
			else if ( item.ClassName == "XPBOOST" && item.DropTags.Count == 2 )
			{
				// An XPBOOST item needs exactly two drop tags, a tier integer and a percent float;
				// if either fails to parse, nothing is applied.
				int tier;
				float percent;
				if ( int.TryParse(item.DropTags[0], out tier) 
					&& float.TryParse(item.DropTags[1], out percent) )
				{
					ExperienceManager.AddExpModifier(tier, percent);
				}
			}
		}
	}
	
	void ApplyCaps(Spec spec)
	{
		List<PromotionManager.PromotionInfo> promotions = GameObject.Find("Monetization").GetComponent<PromotionManager>()
		                                            .GetActivePromotions();
		
		// For a 100-cap spec with a promotion giving 150, the player receives 150.
		// BroadcastMessage then sends ModifyCurrency to every component on the Player object and
		// its children.
		int awardVal = PromotionManager.BottlecapPurchaseBonus.ApplyBest(promotions, (int)spec.Value);
		GameObject.Find("Player").BroadcastMessage("ModifyCurrency",
		                                           new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS,
		                                                                   awardVal,
		                                                                   "RealMoneyPurchase",
		                                                                   false));
	}

	void ApplyBundle(Spec spec)
	{
		// Bundle contents come from UberNet's purchasable items, so an UberProductID missing there
		// is logged and nothing is granted.
		if ( !UberNet.PurchasableItems.ContainsKey(spec.UberProductID) )
		{
			Debug.LogError("Unknown bundle in ApplyBundle! " + spec.UberProductID);
			return;
		}

		UberNet.PurchasableItem item = UberNet.PurchasableItems[spec.UberProductID];

		foreach ( string contentId in item.BundleContents )
		{
			ApplyProduct(contentId, null, false, false);
		}
	}
}
