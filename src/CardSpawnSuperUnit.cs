/*
 * Spawns a unit from a card tied to a SuperUnit that can become fatigued and be woken by paying
 * its wake cost. CanUseOn refuses once three super units are alive or, outside replay, while the
 * unit is fatigued. UseCard sends a fatigued card back to the hand. When the unit is fatigued,
 * SetCustomUI replaces the card's custom UI with a wake panel. OnWakeClick charges the currency
 * locally and on the server, wakes the unit, has sibling cards refresh their wake buttons, and
 * plays the card.
 */
using UnityEngine;

public class CardSpawnSuperUnit : CardSpawnUnit
{
    public GameObject CardWakeUIPrefab;
    private GameObject WakeUI;
    private SuperUnit MySuperUnit;
    private AttackingArmyManager internalArmyMan;
    /// <summary>
    /// This caps how many super units may be alive at once; the check is at three or more.
    /// </summary>
    private readonly int SuperUnitSpawnCap = 3;

    private AttackingArmyManager armyMan
    {
        get
        {
            if (internalArmyMan == null)
            {
                // The army manager is found by name once and reused on later reads.
                internalArmyMan = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
            }
            return internalArmyMan;
        }
    }

    private void SetSuperUnitRef(SuperUnit suRef)
    {
        MySuperUnit = suRef;
        // The spawned unit's level follows the super unit's current level.
        UnitLevel = suRef.CurrentLevel;
    }

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        if (armyMan.LivingSuperUnitCount >= SuperUnitSpawnCap)
        {
            return false;
        }
        if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && MySuperUnit.IsFatigued)
        {
            return false;
        }
        return base.CanUseOn(obj, hit);
    }

    protected override void UseCard(GameObject obj)
    {
        if (MySuperUnit.IsFatigued)
        {
            // force the card back to the hand
            ReturnCardToHand();
            return;
        }

        base.UseCard(obj);
    }

    public override SuperUnit GetSuperUnitRef()
    {
        if (MySuperUnit == null)
        {
            if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
            {
                // In replay or defence, no reference was set, so it is matched from the army's
                // super units by this card's prefab.
                MySuperUnit = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().SuperUnits.Find(s => s.CardPrefabSpawn == PrefabInfo);
            }
        }
        return MySuperUnit;
    }

    protected override void SetPrefab(GameObject prefab)
    {
        base.SetPrefab(prefab);
        // Instances made from a prefab take the super unit reference from the prefab's component.
        MySuperUnit = prefab.GetComponent<CardSpawnSuperUnit>().MySuperUnit;
    }

    public override void SetCustomUI(GameObject container)
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
        {
            return;
        }
        if (!MySuperUnit.IsFatigued)
        {
            base.SetCustomUI(container);
        }
        else
        {
            WakeUI = null;

            // The loop runs in reverse because children are destroyed while iterating. One active
            // child named like the wake prefab is kept and everything else is removed, so repeated
            // calls reuse a single wake panel.
            for (int i = container.transform.childCount - 1; i >= 0; --i)
            {
                Transform child = container.transform.GetChild(i);
                if (child.gameObject.name != CardWakeUIPrefab.name || !child.gameObject.activeSelf)
                {
                    child.gameObject.SetActive(false);
                    Destroy(child.gameObject);
                }
                else
                {
                    WakeUI = child.gameObject;
                }
            }

            // if the base card is fatigued, clear the container and set up wake
            if (WakeUI == null)
            {
                WakeUI = NGUITools.AddChild(container, CardWakeUIPrefab, false);
                WakeUI.name = CardWakeUIPrefab.name;
            }

            // really fugly.
            Transform WakeButton = WakeUI.transform.FindChild("WakeButton");
            WakeButton.GetComponent<UIButtonMessage>().target = gameObject;
            WakeButton.gameObject.SetActive(CanWake());            
            WakeUI.transform.FindChild("Costlabel").GetComponent<UILabel>().text = MySuperUnit.AttackWakeCost.ToString();
        }
    }

    private bool CanWake()
    {
        // Example: with 4 cards played of a maximum of 5 and enough BC, 4 + 1 ≤ 5 allows waking,
        // but with 5 played it is refused. A unit that was already deployed cannot be woken.
        if (MySuperUnit.IsFatigued && !MySuperUnit.bWasDeployed && CardInventory.instance.cardsPlayedInBattle + 1 <= CardInventory.instance.CardMaximum &&
            UberNet.GetServerCurrency("BC") >= MySuperUnit.AttackWakeCost)
        {
            return true;
        }
        return false;
    }

    private void OnWakeClick(GameObject obj)
    {
        if (CanWake())
        {
            UberNet.ModifyServerCurrency("BC", -MySuperUnit.AttackWakeCost);
            // The cost is deducted from the local balance at once, and the server balance change
            // runs as a coroutine on UberNet's host.
            UberNet.CoroutineHost.StartCoroutine(UberNet.ModifyVirtualCurrencyBalance("BC", -MySuperUnit.AttackWakeCost, null));

            MySuperUnit.CombatWake();
            WakeUI.SetActive(false);
            Destroy(WakeUI);
            if (transform.parent != null)
            {
                transform.parent.BroadcastMessage("UpdateWakeUI", SendMessageOptions.DontRequireReceiver);
            }
            // The card is played immediately after waking, with null as the target object.
            UseCard(null); // card passes itself
        }
    }

    private void UpdateWakeUI()
    {
        // This runs on sibling cards after a wake has spent currency or card allowance, and hides
        // any wake button that can no longer be afforded.
        if (MySuperUnit.IsFatigued && !MySuperUnit.bWasDeployed &&
            WakeUI != null && WakeUI.activeSelf && !CanWake())
        {
            Transform WakeButton = WakeUI.transform.FindChild("WakeButton");
            WakeButton.gameObject.SetActive(false);
        }
    }
}
