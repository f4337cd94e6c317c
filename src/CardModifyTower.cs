/*
 * Applies this card's effect to one tower the player targets. CanUseOn accepts only objects with a
 * tower BuildingInfo. It rejects towers that already carry any of this object's mods when the
 * duplicate check is on, and in attack mode it rejects spots covered by a card inhibitor. UseCard
 * checks the play allowance and the inhibitor again before broadcasting the effect, records a
 * replay event and notifies the attacking army. ReplayUse finds the tower again near a recorded
 * position and applies the mods directly.
 */
using UnityEngine;
using System;

public class CardModifyTower : CardBaseUsage
{
    public string CheckForModSourceID; // Optional if we don't need a way of checking for "duplicate" effects  
    public AudioCue ActivateCue = null;

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        // for debugging
        Debug.Log("CanUseOn::" + obj.name);

        bool bHasMod = false;

        bool bHasSupport = false;

        BuildingInfo info = obj.GetComponent<BuildingInfo>();
        if (info == null || !info.bIsTower)
        {
            return false;
        }

        if (CheckForModSourceID != string.Empty)
        {
            TempModTargetBase tempModTarget = obj.GetComponent<TempModTargetBase>();
            if (tempModTarget != null)
            {
                // This checks every CardTempModEffect on the object, so a match on any one mod
                // blocks the card.
                bHasMod = Array.Exists(gameObject.GetComponents<CardTempModEffect>(), delegate(CardTempModEffect effect)
                {
                    return tempModTarget.HasMod(effect.Mod);
                });
            }
        }
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            bHasSupport = CheckForCardInhibitor(obj.transform.position);
        }
            
        return !bHasMod && !bHasSupport;
    }

    protected override void UseCard(GameObject obj)
    {
        // When the play allowance or the inhibitor refuses, the card goes back to the hand before
        // any effect is applied.
        if (!CardInventory.instance.TryPlayCard())
        {
            ReturnCardToHand();
            return;
        }
                
        // This inhibitor check uses the placement UI's valid-placement marker position, not the
        // tower's position.
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && CheckForCardInhibitor(Info.PlacementUIObj.GetComponent<CardUIPartsReference>().CardValidPlacement.transform.position))
        {
            ReturnCardToHand();
            return;
        }
        
        CardInUse = true;
        BroadcastMessage("ApplyCardEffect", obj);

        if (obj.audio != null && ActivateCue != null)
        {
            ActivateCue.SetSource(obj.audio);
            ActivateCue.Play();
        }

        if (obj != null)
        {
            // The prefab name and tower position are what a replay later passes to ReplayUse.
            new ReplayEventCards(PrefabInfo.name, obj.transform.position);
            GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().CardStartAttack();
        }

        CompleteCardUsage(obj);

        PlayGenericUsageSound();
    }

    public override void ReplayUse(Vector3 position)
    {
        // A sphere of radius 1 around the recorded position is searched. The first collider
        // passing CanUseOn gets the mods, and the break stops after that one tower.
        Collider[] colliders = Physics.OverlapSphere(position, 1.0f);

        foreach (Collider col in colliders)
        {
            if (CanUseOn(col.gameObject, new RaycastHit()))
            {
                GameObject obj = col.gameObject;

                CardTempModEffect[] mods = GetComponents<CardTempModEffect>();
                foreach (CardTempModEffect mod in mods)
                {
                    // ApplyCardEffect is called directly on this object's own mod components, not
                    // broadcast to children as in UseCard.
                    mod.ApplyCardEffect(obj);
                }

                if (obj.audio != null && ActivateCue != null)
                {
                    ActivateCue.SetSource(obj.audio);
                    ActivateCue.Play();
                }
                break;
            }
        }
    }
}
