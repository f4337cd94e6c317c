/*
 * Holds the settings for a unit spawning from a card, such as its prefab, level, rarity, spawn
 * effect and transition timing. When SpawnComplete arrives, a super-unit card hands this object to
 * the attack panel through "AbsorbSuperUnitCard"; for any other card the object destroys itself.
 */
using UnityEngine;

// Handles updating a unit that is spawning from a card
public class PreSpawnUnitInfo : MonoBehaviour
{
    public GameObject PrefabUnit;
    public bool TransToDeck = false;
    public bool TransToSpawn = false;
    public float TransStartTime;
    public Vector3 TransStartPos;
    public GameObject SpawnEffectPrefab;
    public CardInfo.eCardRarity Rarity;

    public float TotalSpawnTime;
    public float SpawnCardDestroyTime;

    // Spawned unit
    public int UnitLevel = 0;
    public SuperUnit SuperUnitRef = null;

    public CardBaseUsage UsagePrefab = null;

    public bool HasSpawned = false;

    void SpawnComplete()
    {
        // The cast yields null for any usage that is not CardSpawnSuperUnit, including a null
        // UsagePrefab, which leads to destruction.
        if (UsagePrefab as CardSpawnSuperUnit != null)
        {
            GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttack.BroadcastMessage("AbsorbSuperUnitCard",this);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
