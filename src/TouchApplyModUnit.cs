using UnityEngine;
	public class TouchApplyModUnit : TouchApplyMod
	{
		// Use this for initialization
		void Start ()    
		{
					
		}

		/// <summary>
		/// Limits effects to units. A hit on a child collider is redirected to its direct parent
		/// once, and non-units are ignored.
		/// </summary>
		protected override void ApplyEffect(GameObject obj)
		{
			// make sure this is a unit
			if (obj.GetComponent<UnitAttackable>() == null)
			{
				if (obj.transform.parent == null)
				{
					return;
				}
				obj = obj.transform.parent.gameObject;
			}
			if (obj.GetComponent<UnitAttackable>() == null)
			{
				return;
			}

			base.ApplyEffect(obj);
		}
	}
