/*
 * Fills one credit-pack button from its product spec. UpdateFromSpecs stores the spec, reads name,
 * price and description from the spec owner's product manager, splits the description at its plus
 * sign, writes the parts to child labels chosen by object name and enables the button. UpdateBonus
 * then shows the extra caps from the best active promotion.
 */
using System;
using UnityEngine;

using Soomla.Upgrades;

public class CreditBuy : MonoBehaviour
{
	public PurchaseableProductSpec.ProductEnum product;
	
	public UILabel	BonusLabel;
	public GameObject	BonusObject;
	public GameObject	DescBonusBG;

	public double CreditValue
	{
		get { return mySpec == null ? 0 : mySpec.Value; }
	}

	private PurchaseableProductSpec.Spec mySpec;

	void WaitingForManager()
	{
		GetComponent<UIButton>().isEnabled = false;
		BonusObject.SetActive(false);
	}

	void UpdateFromSpecs(PurchaseableProductSpec specs)
	{
		PurchaseableProductSpec.Spec mine = specs.GetSpec(product);
		mySpec = mine;
		string productId = mine.ProductID;
		
		UILabel[] labels = transform.GetComponentsInChildren<UILabel>();

		// Description formatted "Price + Bonus"
		string desc = specs.ProductManager.GetProductDesc(productId);
		if ( desc == null )
			desc = string.Empty;

		int bonusPlusIndex = desc.IndexOf("+");

		string descBase = string.Empty;
		string descBonus = string.Empty;
		if ( bonusPlusIndex < 0 )
		{
			descBase = desc;
			descBonus = string.Empty;
		}
		else
		{
			// Walks back from the plus sign to the start of its word, so "100 Caps +20 Bonus"
			// splits into "100 Caps " and "+20 Bonus", while "100+20" walks back to index 0 and
			// puts the whole text in the bonus part.
			while ( bonusPlusIndex > 0 && !System.Char.IsWhiteSpace(desc[bonusPlusIndex-1]) )
				--bonusPlusIndex;

			descBase = desc.Substring(0,bonusPlusIndex);
			descBonus = desc.Substring(bonusPlusIndex,desc.Length-bonusPlusIndex);
		}

		DescBonusBG.SetActive(!string.IsNullOrEmpty(descBonus));

		foreach (UILabel label in labels)
		{
			try
			{
				switch(label.gameObject.name)
				{
				case "Label":	label.text = specs.ProductManager.GetProductName(productId) ?? string.Empty; break;
				case "Price":	label.text = specs.ProductManager.GetProductPrice(productId) ?? string.Empty; break;
				case "Desc":	label.text = descBase; break;
				case "DescBonus":	label.text = descBonus; break;
				default: break;
				}

				GetComponent<UIButton>().isEnabled = true;
			}
			catch(Exception e)
			{
				print("UpdateFromSpecs " + e.Message);
			}
		}

		UpdateBonus();
	}

	void UpdateBonus()
	{
		if ( mySpec == null )
			return;

		int bonusVal = PromotionManager.BottlecapPurchaseBonus.ApplyBest((int)mySpec.Value);
		if ( bonusVal != mySpec.Value )
		{
			BonusObject.SetActive(true);
			// For a 100-unit spec whose best promotion yields 120, the "%d" in the localized text
			// becomes 20.
			BonusLabel.text = Localization.instance.Get("BottleCapBonus").Replace("%d",(bonusVal - (int)mySpec.Value).ToString());
		}
		else 
		{
			BonusObject.SetActive(false);
		}
	}
}
