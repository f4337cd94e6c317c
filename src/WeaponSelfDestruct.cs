using UnityEngine;

//special weapon that attacks by hitting targets
public class WeaponSelfDestruct : WeaponBase
{
	public float ExplosionRadius;
	
	//called by unity
	public override void Update()
	{
		//override and don't call
	}

	/// <summary>
	/// Raises the controller collider hit event.
	/// </summary>
	/// <param name="hitInfo">Hit info.</param>
	void OnControllerColliderHit(ControllerColliderHit hitInfo)
	{
		CheckDestruct(hitInfo.gameObject);
	}
	
	/// <summary>
	/// Raises the collision enter event.
	/// </summary>
	/// <param name="hitInfo">Hit info.</param>
	void OnCollisionEnter(Collision hitInfo)
	{
		CheckDestruct(hitInfo.gameObject);
	}
	
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="other">Other.</param>
	void OnTriggerEnter(Collider other)
	{
		CheckDestruct(other.gameObject);
	}
	
	/// <summary>
	/// Checks if can destruct.
	/// </summary>
	/// <param name="obj">Game object that hit this object.</param>
	private void CheckDestruct(GameObject obj)
	{
		//only get triggered by objects that have attackable components
		if(!bUnitDead && obj.GetComponent<Attackable>() != null)
		{
			Explode();
            // Disabling marks the explosion as done, so the HealthDepleted broadcast below does
            // not explode a second time.
            enabled = false;
            BroadcastMessage("HealthDepleted", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	protected override void HealthDepleted()
	{
		// Guards against exploding twice when death follows a contact explosion.
		if(enabled)
        {
            Explode();
            enabled = false;
        }
        base.HealthDepleted();
	}
	
	//deal area damage in center of self at depletion
	private void Explode()
	{
		// Every collider in the sphere gets an attack, so a target with several colliders is hit
		// once per collider.
		Collider[] cols = Physics.OverlapSphere(transform.position, ExplosionRadius, (int)ValidTargetLayers);
		foreach(Collider col in cols)
		{
			col.gameObject.BroadcastMessage("ReceiveAttack", new AttackInfo(this, Damage));
		}
		BroadcastMessage("PlayDestroyEffects", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Autos the destrcut when this object dies.
	/// </summary>
	private void AutoDestrcut()
	{
		CheckDestruct(this.gameObject);
	}
}
