/*
 * Ability that, after a start delay, drops rain on the player's live towers in order of distance,
 * spreading the strikes over time. SpawnRain creates each rain effect and hands it the target
 * building and the current level's damage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuperUnitAbilityRainFire : SuperUnitAbilityComponentBase
{
	#region Member Vars
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public float[] DamageAmount;
	public float RainStartDelaySeconds;
	public float RainDistTimeMuliplier;
	
	public GameObject RainPrefab;
	#endregion
	
	#region Properties
	public override bool CanUse
	{
		get
		{
			return true;
		}
	}	
	#endregion
	
	#region Functions
	public override void ExecuteAbility()
	{
		if (bHasDied)
			return;

		StartCoroutine(StartRain());
		base.ExecuteAbility();
	}
	
	IEnumerator StartRain()
	{
		// Looked up before the delay, from the object named "Player".
		PlayerManager playerMan = GameObject.Find("Player").GetComponent<PlayerManager>();
		yield return new WaitForSeconds(RainStartDelaySeconds);

		var sortedBuildings = new List<BuildingSortData>();
		foreach (var buildingObj in playerMan.Buildings)
		{
			var info = buildingObj.GetComponent<BuildingInfo>();
			// Only towers whose health is not depleted are targeted.
			if(info && info.bIsTower && !info.bHealthDepleted)
				sortedBuildings.Add(new BuildingSortData(buildingObj, (buildingObj.transform.position - transform.position).magnitude));
		}
		// Nearest first, so strikes sweep outward from this unit.
		sortedBuildings.Sort((x,y) => x.distance.CompareTo(y.distance));

		var startTime = Time.timeSinceLevelLoad;
		// Once per frame, spawns rain on every building whose delay has passed; i only advances
		// inside the inner loop. With a multiplier of 0.1, buildings 5, 8 and 20 units away are
		// struck about 0.5, 0.8 and 2 seconds after startTime.
		for(int i=0; i<sortedBuildings.Count; )
		{
			yield return 0;
			while(i < sortedBuildings.Count && ((sortedBuildings[i].distance*RainDistTimeMuliplier) + startTime < Time.timeSinceLevelLoad))
			{
				// A building destroyed in the meantime is skipped but still counted.
				if(sortedBuildings[i].building)
					SpawnRain(sortedBuildings[i].building);
				i++;
			}
		}
	}

	/// <summary>
	/// Pairs a building with its distance from this unit at scan time.
	/// </summary>
	private struct BuildingSortData {
		public GameObject building;
		public float distance;
		public BuildingSortData(GameObject b, float d) {
			building = b;
			distance = d;
		}
	}

	void SpawnRain(GameObject buildingObj)
	{
		var instance = Instantiate(RainPrefab, buildingObj.transform.position, Quaternion.identity) as GameObject;
		// Received by SetDamage on the spawned rain, which damages that building.
		instance.BroadcastMessage("SetDamage",new KeyValuePair<GameObject, float>(buildingObj, DamageAmount[Level]));
	}
#region Functions Overridden

	public override float GetUIAbilityStat(int level)
	{
		return DamageAmount[level];
	}
	#endregion
	#endregion
}
