/*
 * Fills a card detail panel from a CardInfo with the description, the category icon, and attack
 * and health figures taken from the prefab the card spawns. The row for a figure is hidden when it
 * has no value. A description set through OverrideDetailsString replaces the card's own text in
 * every later update.
 */
using UnityEngine;

public class CardDetailUI : MonoBehaviour
{
    public GameObject AttackInfoObj;
    public UILabel AttackLabel;
    public GameObject HealthInfoObj;
    public UILabel HealthLabel;
    public UISprite CategorySprite;
    public UILabel DescriptionLabel;

    public float StartingY { get; protected set; }

    public CardInfo currentCardInfo;
    string descriptionOverride;

    private void Awake()
    {
        // Keeps the local y at wake-up in StartingY for readers of this panel.
        StartingY = transform.localPosition.y;
    }

    public void UpdateDetailsFromInfo(CardInfo ci)
    {
        currentCardInfo = ci;

        // Once set, the override is shown for every card displayed afterwards.
        DescriptionLabel.text = descriptionOverride != null ? descriptionOverride : ci.CardDescription;

        GameObject go = ci.gameObject;

        if (go != null)
        {
            if (CategorySprite != null)
            {
                CategorySprite.spriteName = CardInfo.GetCategoryIconName(ci.CardCategory);
            }

            // -1 marks a stat the card does not provide.
            int attack = -1;
            int health = -1;

            CardSpawnUnit su = go.GetComponent<CardSpawnUnit>();
            if (su != null)
            {
                UnitInfo unitInfo = su.SpawnPrefab != null ? su.SpawnPrefab.GetComponent<UnitInfo>() : null;
                // Unit cards read damage and max health at the card's UnitLevel, so UnitLevel must
                // be a valid index into MaxHealthAtLevel.
                attack = unitInfo != null ? (int)unitInfo.GetWeaponDamage(su.UnitLevel) : -1;

                Attackable unitAttackable = su.SpawnPrefab.GetComponent<Attackable>();
                health = unitAttackable != null ? (int)unitAttackable.MaxHealthAtLevel[su.UnitLevel] : -1;
            }

            CardSpawnBuilding sb = go.GetComponent<CardSpawnBuilding>();
            if (sb != null)
            {
                // Building cards use level 0. This block runs after the unit block, so if both
                // components sit on one object, these values replace the unit ones.
                BuildingInfo bi = sb.SpawnPrefab.GetComponent<BuildingInfo>();
                attack = bi != null ? (int)bi.GetWeaponDamage(0) : -1;

                Attackable sbAttackable = sb.SpawnPrefab.GetComponent<Attackable>();

                CardGrantSuperUnit su2 = go.GetComponent<CardGrantSuperUnit>();
                if (su2 != null)
                {
                    // A super-unit grant card shows the health of the super unit it grants instead
                    // of the building's own health.
                    sbAttackable = su2.SuperUnitCardPrefabSpawn.GetComponent<CardSpawnSuperUnit>().SpawnPrefab.GetComponent<Attackable>();
                }

                health = sbAttackable != null ? (int)sbAttackable.MaxHealthAtLevel[0] : -1;
            }

            // Attack is shown from zero upward, but health must be above zero, so a health of 0
            // hides its row.
            if (attack >= 0)
            {
                if (AttackInfoObj != null)
                { if (AttackInfoObj.activeSelf == false) { AttackInfoObj.SetActive(true); } }

                if (AttackLabel != null)
                {
                    AttackLabel.text = attack.ToString();
                }
            }
            else
            {
                if (AttackInfoObj != null)
                { if (AttackInfoObj.activeSelf == true) { AttackInfoObj.SetActive(false); } }
            }

            if (health > 0)
            {
                if (HealthInfoObj != null)
                { if (HealthInfoObj.activeSelf == false) { HealthInfoObj.SetActive(true); } }

                if (HealthLabel != null)
                {
                    HealthLabel.text = health.ToString();
                }
            }
            else
            {
                if (HealthInfoObj != null)
                { if (HealthInfoObj.activeSelf == true) { HealthInfoObj.SetActive(false); } }
            }
        }
        else
        {
            // Without a card object, the whole panel is hidden.
            gameObject.SetActive(false);
        }
    }

    public void UpdateDetails(GameObject go)
    {
        // The object must carry a CardPackCard; its CardInfo is the one shown.
        CardPackCard cpc = go.GetComponent<CardPackCard>();
        CardInfo ci = cpc.GetCardInfo();

        UpdateDetailsFromInfo(ci);
    }

    public void OverrideDetailsString(string str)
    {
        DescriptionLabel.text = str;
        descriptionOverride = str;
    }
}
