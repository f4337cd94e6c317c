/*
 * Does nothing per frame; when health runs out with no target set, it deals Damage once to every
 * collider within ExplosionRadius on ValidTargetLayers and plays destroy effects.
 */
using UnityEngine;

public class WeaponDeath : WeaponBase 
{
	public float ExplosionRadius;


	public override void Update()
	{
		//No Update for this weapon
	}

	protected override void HealthDepleted()
	{
		base.HealthDepleted();
		if (CurrentTarget == null)
		{
			Explode();
		}
	}

	private void Explode()
	{
		Collider[] Cols = Physics.OverlapSphere(transform.position, ExplosionRadius, ValidTargetLayers);
		foreach (Collider col in Cols)
		{
			col.gameObject.BroadcastMessage("ReceiveAttack", new AttackInfo(this, Damage));
		}
		BroadcastMessage("PlayDestroyEffects", SendMessageOptions.DontRequireReceiver);
	}
}
