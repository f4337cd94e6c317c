/*
 * For each entry in Mods, keeps the touching objects whose enabled TempModTarget belongs to a unit
 * in one of the entry's categories. The set is updated on trigger and collision enter, stay and
 * exit. Every PulseTime seconds, Update broadcasts AddCollisionMod with that mod to each tracked
 * target and drops targets whose TempModTarget has been disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingApplyModOnTouch : MonoBehaviour {

	[System.Serializable]
	public class ModOnTouch
	{
		public TempModSpec Mod;
		public UnitInfo.eUnitCategory[] UnitCats;
		/// <summary>
		/// Keyed by the touched object. The value is the TempModTarget found on it or on a child,
		/// and its enabled flag is checked on each pulse.
		/// </summary>
		public Dictionary<GameObject, TempModTargetBase> Targets = new Dictionary<GameObject, TempModTargetBase>();
	}
	public ModOnTouch[] Mods;
	
	private float fLastPulseTime;
	public float PulseTime = 0.5f;
	
	// Track whether we can apply mods to an object
	void OnTriggerEnter(Collider coll)
	{
		AddTarget(coll.gameObject);
	}
	void OnTriggerExit(Collider coll)
	{
		RemoveTarget(coll.gameObject);
	}
	void OnTriggerStay(Collider coll)
	{
		// Stay events re-add targets, so one dropped after being disabled returns once it is
		// enabled again while still touching.
		AddTarget(coll.gameObject);
	}

	void OnCollisionEnter(Collision coll)
	{
		AddTarget(coll.gameObject);
	}

	void OnCollisionExit(Collision coll)
	{
		RemoveTarget(coll.gameObject);
	}

	void OnCollisionStay(Collision coll)
	{
		AddTarget(coll.gameObject);
	}

	void AddTarget(GameObject tgt)
	{
		var tmt = tgt.GetComponent<TempModTarget>();
		if (tmt == null)
		{
			tmt = tgt.GetComponentInChildren<TempModTarget>();
			if (tmt == null)
			{
				return; // no go
			}
		}
		if (!tmt.enabled)
			return;

		// UnitInfo is looked up on the TempModTarget's TargetObject first, then on the touched
		// object itself.
		var unitInfo = tmt.TargetObject.GetComponent<UnitInfo>();
		if (unitInfo == null)
		{
			unitInfo = tgt.GetComponent<UnitInfo>();
			if (unitInfo == null)
			{
				return; // no go
			}
		}

		foreach (var mod in Mods)
		{
			foreach (var cat in mod.UnitCats)
			{
				if (cat == UnitInfo.eUnitCategory.CAT_ALL || unitInfo.UnitCategory == cat)
				{
					// Indexer assignment means several matching categories or repeated stay events
					// leave a single entry.
					mod.Targets[tgt] = tmt; // can mod this unit
				}
			}
		}
	}

	void RemoveTarget(GameObject tgt)
	{
		foreach (var mod in Mods)
		{
			mod.Targets.Remove(tgt);
		}
	}
	
	void Update()
	{
		// For example, with PulseTime 0.5 and the last pulse at 2.0, the next pulse happens on the
		// first frame after 2.5. Destroyed targets are skipped.
		if (Time.timeSinceLevelLoad > fLastPulseTime + PulseTime)
		{
			foreach (var mod in Mods)
			{
				// Removals are collected separately because the dictionary cannot change while its
				// keys are being enumerated.
				List<GameObject> removeTargets = new List<GameObject>();
				foreach (GameObject tgt in mod.Targets.Keys)
				{
					if (tgt != null)
					{
						if (mod.Targets[tgt].enabled)
						{
							ApplyEffectFast(mod, tgt);
						}
						else
						{
							// target got disabled.
							removeTargets.Add(tgt);
						}
					}
				}
				foreach (var r in removeTargets) mod.Targets.Remove(r);
			}
			fLastPulseTime = Time.timeSinceLevelLoad;
		}
	}
	
	// send the message regardless of pulse time
	void ApplyEffect(GameObject obj)
	{
		// Unlike Update, this ignores the pulse timer and only sends mods whose target set already
		// holds obj.
		foreach (var mod in Mods)
		{
			if (mod.Targets.ContainsKey(obj))
			{
				obj.BroadcastMessage("AddCollisionMod", new TempModParam(mod.Mod, name), SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	void ApplyEffectFast(ModOnTouch motd, GameObject obj)
	{
		obj.BroadcastMessage("AddCollisionMod", new TempModParam(motd.Mod, name), SendMessageOptions.DontRequireReceiver);
	}

}
