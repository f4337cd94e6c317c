/*
 * While enabled, forwards every object that enters or stays in its trigger or collision to
 * ApplyCardEffect receivers on this object and its children. Confirming placement enables it,
 * turns it green and, when Lifetime is positive, schedules its destruction after that many
 * seconds. With bUseRange set, the usage's range becomes its scale.
 */
using UnityEngine;

	public class TouchApplyMod : MonoBehaviour
	{
		public float Lifetime;
		public bool bUseRange = false;

		// Use this for initialization
		void Start ()    
		{
		}

		protected virtual void ApplyEffect(GameObject obj)
		{
			if (enabled)
			{
				BroadcastMessage("ApplyCardEffect", obj, SendMessageOptions.DontRequireReceiver);
			}
		}

		void OnTriggerEnter(Collider coll)
		{
			ApplyEffect(coll.gameObject);
		}
		void OnTriggerStay(Collider coll)
		{
			ApplyEffect(coll.gameObject);
		}
		void OnCollisionEnter(Collision coll)
		{
			ApplyEffect(coll.gameObject);
		}
		void OnCollisionStay(Collision coll)
		{
			ApplyEffect(coll.gameObject);
		}


		void PlacementConfirmed()
		{
			enabled = true;
			renderer.material.SetColor("_Color", new Color(0,1,0,1));
			if (Lifetime > 0)
			{
				Invoke("LifeTimeExpired", Lifetime);
			}
		}

		void SetUsageSource(CardBaseUsage usage)
		{
			if (bUseRange)
			{
				transform.localScale = new Vector3(usage.Range, usage.Range, usage.Range);   
			}
		}
	
		void OnDestroy()
		{
			CancelInvoke("LifeTimeExpired");
		}

		void LifeTimeExpired()
		{
			this.gameObject.SetActive(false);
			NGUITools.Destroy(this.gameObject);

		}
	}
