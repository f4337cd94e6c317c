/*
 * Area form of the temporary-modifier ability. It pauses the unit, applies each modifier to every
 * collider within the level's radius on the chosen layers after AnimationLeadTime, plays an effect
 * there, and resumes movement after AnimationFinishTime.
 */
using UnityEngine;

public class SuperUnitAbilityTempModArea : SuperUnitAbilityTempMod
{
	#region Member Vars
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public float[] Radius;
	public LayerMask layers;
	public float AnimationLeadTime;
	public float AnimationFinishTime;
	public GameObject EffectPrefab;
	protected GameObject EffectObject;
	#endregion
	#region Properties
	public float radius
	{
		get
		{
			// Radius is indexed per level, like the modifier lists.
			return Radius[Level];
		}
	}
	#endregion
	#region Functions
	public override void ExecuteAbility()
	{
		if (!CanUse)
			return;
		
		SendMessageUpwards("PauseMovement", true);
		Invoke("DoTempMod", AnimationLeadTime);
		Invoke("ResumeMovement", AnimationFinishTime);
		// Calls ExecuteAbilityBase rather than base.ExecuteAbility, so the parent class's
		// broadcast of modifiers to its own unit does not run.
		ExecuteAbilityBase();
	}
	
	void DoTempMod()
	{
		// Each modifier goes to each collider found, so a unit with two colliders in range
		// receives every modifier twice.
		Collider[] colliders = Physics.OverlapSphere(transform.position, radius, layers);
		foreach (TempModSpec itrSpec in tempModSpec)
		{
			foreach (Collider other in colliders)
			{		
				TempModParam modParam = new TempModParam(itrSpec, gameObject.name);
				other.BroadcastMessage("AddCollisionMod",modParam,SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Do the explosion effect
		if (EffectPrefab != null)
		{
			// The effect object is created once and reused: later casts move it here and replay
			// its animations and particles.
			if (EffectObject == null)
			{
				EffectObject = Instantiate(EffectPrefab, transform.position, transform.rotation) as GameObject;
				GameObject FxContainer = GameObject.Find("FXContainer");
				if (FxContainer != null)
					EffectObject.transform.parent = FxContainer.transform;
			}
			else
			{
				EffectObject.transform.position = transform.position;
				EffectObject.transform.rotation = transform.rotation;
				// HACK
				foreach (Animation anim in EffectObject.GetComponentsInChildren<Animation>())
				{
					anim.Play();
				}
				if (EffectObject.particleSystem)
				{
					EffectObject.particleSystem.Play();
				}
			}
		}
	}
	private void ResumeMovement() 
	{
		SendMessageUpwards("PauseMovement", false);
	}
	#region Functions overridden
	public override float GetUIAbilityStat(int level)
	{
		// Stun abilities report their duration instead of a delta.
		if (Specs[level].tempModSpec[0].ComponentMember == "ApplyStun")
		{
			return (float)Specs[level].tempModSpec[0].Duration;
		}
		return (float)Specs[level].tempModSpec[0].Delta;
	}
	#endregion
	#endregion
}
