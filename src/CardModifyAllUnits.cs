/*
 * Applies this card's effect to each living unit the attacking army has deployed, in a wave
 * spreading outward from the card's position. UseCard starts ApplyInCascade and then calls
 * CompleteCardUsage without waiting for it. The coroutine snapshots the deployed units, keeps the
 * valid ones, and sorts them nearest first. Each frame it broadcasts ApplyCardEffect for every
 * unit whose distance times DistTimeMultiplier has elapsed since the start. Units deployed after
 * the snapshot are never reached. The activation cue plays at most once, on the first reached unit
 * with an audio source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CardModifyAllUnits : CardBaseUsage
{
    public string CheckForModSourceID; // Optional if we don't need a way of checking for "duplicate" effects  

    public AudioCue ActivateCue = null;

    public float DistTimeMultiplier;

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        return true;
    }

    private bool IsValidUnit(GameObject obj)
    {
        // A unit is rejected if it is null, lacks UnitInfo or Attackable, or has health at or
        // below zero.
        if (obj == null ||
            obj.GetComponent<UnitInfo>() == null ||
            obj.GetComponent<Attackable>() == null ||
            obj.GetComponent<Attackable>().CurrentHealth <= 0.0f)
        {
            return false;
        }

        bool bHasMod = false;

        // With CheckForModSourceID set, a unit already holding the mod from this object's
        // CardTempModEffect is skipped. This needs that component on this object.
        if (CheckForModSourceID != string.Empty)
        {
            TempModTargetBase tmt = obj.GetComponent<TempModTargetBase>();
            if (tmt != null)
            {
                bHasMod = tmt.HasMod(this.gameObject.GetComponent<CardTempModEffect>().Mod);
            }
        }

        return !bHasMod;
    }

    protected override void UseCard(GameObject obj)
    {
        CardInUse = true;
        // start a coroutine to affect units 'simultaneously' starting with the closest
        StartCoroutine(ApplyInCascade());

        CompleteCardUsage(obj);

        PlayGenericUsageSound();
    }

    private IEnumerator ApplyInCascade()
    {
        bool bHasPlayedSound = false;

        PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();
        // sort the list
        List<UnitSortData> sortedUnits = new List<UnitSortData>();
        // The unit list comes from the army manager on the AttackingPlayer object and is read only
        // once, here.
        List<GameObject> deployedUnits = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().ActiveDeployedUnits;
        // Only living deployed units that do not already hold this mod are queued here.
        foreach (GameObject unit in deployedUnits)
        {
            if (!IsValidUnit(unit))
            {
                continue;
            }
            sortedUnits.Add(new UnitSortData(unit, (unit.transform.position - transform.position).magnitude));
        }
        // The ascending sort lets the cascade below walk the list once from nearest to farthest.
        sortedUnits.Sort(delegate(UnitSortData x, UnitSortData y) { return x.distance.CompareTo(y.distance); });
        int currentIndex = 0;

        // wait a frame so the card can play it's visual effect (meh)
        yield return 0;

        float startTime = Time.timeSinceLevelLoad;

        // assume unit list count is sorted (hehe) and will not change
        while (currentIndex < sortedUnits.Count)
        {
            yield return 0;
            // Example: with DistTimeMultiplier 0.05, a unit 40 units away fires 2 seconds after
            // startTime. The inner loop drains every unit that is due, so a long frame can fire
            // several at once.
            while (currentIndex < sortedUnits.Count && sortedUnits[currentIndex].distance * DistTimeMultiplier + startTime < Time.timeSinceLevelLoad)
            {
                // Unity's null check also catches units destroyed since the snapshot. The index
                // still advances past them.
                if (sortedUnits[currentIndex].unit != null)
                {
                    GameObject unit = sortedUnits[currentIndex].unit;

                    if (!bHasPlayedSound && unit.audio != null && ActivateCue != null)
                    {
                        bHasPlayedSound = true;
                        ActivateCue.SetSource(unit.audio);
                        ActivateCue.Play();
                    }
                    // The target unit goes to every component on this object and its children that
                    // handles ApplyCardEffect.
                    BroadcastMessage("ApplyCardEffect", unit);
                }
                ++currentIndex;
            }
        }
    }

    private struct UnitSortData
    {
        public GameObject unit;
        public float distance;
        public UnitSortData(GameObject u, float d)
        {
            unit = u;
            distance = d;
        }
    }

    public override void ReplayUse(Vector3 position)
    {
        Debug.LogError("Replay usage of CardModifyAllUnits not currently implemented");
    }
}
