/*
 * Fills the pack detail panel from a CardPackInfo. The title gets the localized description, and
 * the upsell object is shown with its localized text only when the pack has a non-empty upsell
 * key. UpdatePackDetailUI does not touch the RarityDetail entries.
 */
using System;
using UnityEngine;

public class CardPackDetailUI : MonoBehaviour
{
    public RarityDetail[] DetailsUI;
    public GameObject UpsellObj;
    public UILabel UpsellLabel;
    public UILabel Title;

    public void UpdatePackDetailUI(CardPackInfo packInfo)
    {
        string locKeyStr = Localization.instance.Get(packInfo.DescriptionLocKey);
        Title.text = locKeyStr;

        if(packInfo.UpsellLocKey != string.Empty)
        {
            UpsellObj.SetActive(true);
            UpsellLabel.text = Localization.instance.Get(packInfo.UpsellLocKey);
        }
        else
        {
            UpsellObj.SetActive(false);
        }
    }
    [Serializable]
    public class RarityDetail
    {
        public UISprite RarityBackground;
        public UILabel RarityAmount;
        public UILabel RarityNumber;
        public GameObject RarityUIObject;
    }
}
