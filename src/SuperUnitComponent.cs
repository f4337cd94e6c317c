/*
 * Spawns a super unit's ability objects and looks up ability specs. SetSuperUnitRef creates a
 * child object from each ability's prefab, with zeroed local transform, and initialises it with
 * that ability instance and this GameObject as owner.
 */
using UnityEngine;

public interface ISuperUnitAbilitySpecContainer
{
	SuperUnitAbilitySpec GetSpec(string specName);
	SuperUnitAbilitySpec GetSpec(int index);
}

public class SuperUnitComponent : MonoBehaviour, ISuperUnitAbilitySpecContainer
{
	[HideInInspector]
	public SuperUnit SuperUnitDef;
	
	public SuperUnitAbilitySpec[] AvailableAbilities;

	void SetSuperUnitRef(SuperUnit unit)
	{
		SuperUnitDef = unit;
		
		// Each ability instance gets its own child object, so duplicates are spawned twice.
		foreach (SuperUnitAbilityInstance itr in SuperUnitDef.Abilities)
		{
			GameObject newObj = Instantiate(itr.Spec.AbilityPrefab.gameObject) as GameObject;
			Transform newTrans = newObj.transform;
			newTrans.parent = gameObject.transform;
			newTrans.localPosition = Vector3.zero;
			newTrans.localRotation = Quaternion.identity;
			newTrans.localScale = Vector3.one;
			
			SuperUnitAbilityComponentBase ability = newObj.GetComponent<SuperUnitAbilityComponentBase>();
			ability.Init(itr, this.gameObject);
		}
	}
	
	#region ISuperUnitAbilitySpecContainer implementation
	public SuperUnitAbilitySpec GetSpec(string specName) {
		// An unknown name falls back to the first spec; an empty array throws.
		return System.Array.Find(AvailableAbilities, (SuperUnitAbilitySpec a)=>{return a.name == specName;}) ?? AvailableAbilities[0];
	}
	public SuperUnitAbilitySpec GetSpec(int index) {
		// Out-of-range indices throw.
		return AvailableAbilities[index];
	}
	#endregion
}
