/*
 * Applies this card's effect to each standing tower the player owns, in a wave spreading outward
 * from the card's position. UseCard starts the ApplyInCascade coroutine and then calls
 * CompleteCardUsage without waiting for it. The coroutine collects valid towers with their
 * distances and sorts them nearest first. Each frame it broadcasts ApplyCardEffect for every tower
 * whose distance times DistTimeMultiplier has elapsed since the start. The activation cue plays at
 * most once, on the first reached tower that has an audio source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CardModifyAllTowers : CardBaseUsage
{
    public string CheckForModSourceID; // Optional if we don't need a way of checking for "duplicate" effects  

    public AudioCue ActivateCue = null;

    public float DistTimeMultiplier;

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        return true;
    }

    private bool IsValidTower(GameObject obj)
    {
        bool bHasMod = false;

        // A non-empty CheckForModSourceID turns on the duplicate check, so a tower already holding
        // the mod from this object's CardTempModEffect is skipped. This lookup needs a
        // CardTempModEffect on this object.
        if (CheckForModSourceID != string.Empty)
        {
            TempModTargetBase tmt = obj.GetComponent<TempModTargetBase>();
            if (tmt != null)
            {
                bHasMod = tmt.HasMod(this.gameObject.GetComponent<CardTempModEffect>().Mod);
            }
        }

        BuildingInfo info = obj.GetComponent<BuildingInfo>();
        // Only towers that still have health and do not already hold the mod are queued.
        return (info != null && info.bIsTower && !bHasMod && !info.bHealthDepleted);
    }

    protected override void UseCard(GameObject obj)
    {
        CardInUse = true;
        // start a coroutine to affect towers 'simultaneously' starting with the closest
        StartCoroutine(ApplyInCascade());

        CompleteCardUsage(obj);

        PlayGenericUsageSound();
    }

    private IEnumerator ApplyInCascade()
    {
        bool bHasPlayedSound = false;

        PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();
        // sort the list
        List<BuildingSortData> sortedBuildings = new List<BuildingSortData>();
        foreach (GameObject building in player.Buildings)
        {                        
            if (IsValidTower(building))
            {
                sortedBuildings.Add(new BuildingSortData(building, (building.transform.position - transform.position).magnitude));
            }
        }
        // The sort is ascending by distance, so the index below only has to move forward as time
        // passes.
        sortedBuildings.Sort(delegate(BuildingSortData x, BuildingSortData y) { return x.distance.CompareTo(y.distance); });
        int currentIndex = 0;

        // wait a frame so the card can play it's visual effect (meh)
        yield return 0;
        
        float startTime = Time.timeSinceLevelLoad;
        
        // assume building list count is sorted (hehe) and will not change
        while (currentIndex < sortedBuildings.Count)
        {
            yield return 0;
            // Example: with DistTimeMultiplier 0.1, a tower 30 units away fires once 3 seconds
            // have passed since startTime. Several towers can fire in one frame, and a multiplier
            // of 0 fires all of them on the first frame after the start.
            while (currentIndex < sortedBuildings.Count && sortedBuildings[currentIndex].distance * DistTimeMultiplier + startTime < Time.timeSinceLevelLoad)
            {
                // A tower can be destroyed during the wait. Unity's bool test on the GameObject
                // skips it, but the index still advances.
                if (sortedBuildings[currentIndex].building)
                {
                    GameObject building = sortedBuildings[currentIndex].building;
                    if (!bHasPlayedSound && building.audio != null && ActivateCue != null)
                    {
                        bHasPlayedSound = true;
                        ActivateCue.SetSource(building.audio);
                        ActivateCue.Play();
                    }
                    // BroadcastMessage reaches this card object and its children, which is how the
                    // attached effect components get the target tower.
                    BroadcastMessage("ApplyCardEffect", building);
                }
                ++currentIndex;
            }
        }
    }

    private struct BuildingSortData
    {
        public GameObject building;
        public float distance;
        public BuildingSortData(GameObject b, float d)
        {
            building = b;
            distance = d;
        }
    }

    public override void ReplayUse(Vector3 position)
    {
        Debug.LogError("Replay usage of CaredModifyAllTowers not currently implemented");
    }
}
