/*
 * Tracks timed promotions and exposes the active ones. AddPromotion drops expired entries, starts
 * those already begun and queues the rest. After LoadComplete, a coroutine checks every 10
 * seconds, starting queued promotions whose start has passed and ending active ones whose end has
 * passed, each through the promotion's own Begin or End hook. BottlecapPurchaseBonus scales
 * purchased bottlecap amounts, and callers pick the largest result among the active promotions.
 * Serialization stores each promotion's type name alongside it so the right subclass can be
 * created on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Upgrades;

public class PromotionManager : MonoBehaviour, ISerializable
{
	public abstract class PromotionInfo : ISerializable
	{
		protected DateTime StartTime;
		protected DateTime EndTime;

		public PromotionInfo(DateTime startTime, DateTime endTime)
		{
			StartTime = startTime;
			EndTime = endTime;
		}

		public DateTime GetStartTime() { return StartTime; }
		public DateTime GetEndTime() { return EndTime; }

		public abstract void BeginPromotion();
		public abstract void EndPromotion();

		#region ISerializable implementation

		public virtual bool Serialize(ISerializeContext ctx)
		{
			bool ret = true;
			ret &= ctx.SerializeValue("Start", ref StartTime, true);
			ret &= ctx.SerializeValue("End", ref EndTime, true);

			// A failed read sets EndTime to DateTime.MinValue, so the promotion counts as already
			// ended and AddPromotion discards it.
			if ( !ret && ctx.SerializeMode == ESerializeMode.IN )
				EndTime = DateTime.MinValue;

			return ret;
		}

		#endregion

		public string SerializedName { get { return "PromotionInfo"; } }
		public bool SerializedDataMissingIsError { get { return true; } }
		public bool CanSerializeOut { get { return true; } }
	};

	public class BottlecapPurchaseBonus : PromotionInfo
	{
		public float Percent;

		public int Absolute;

		public BottlecapPurchaseBonus(DateTime startTime, DateTime endTime, float percent = 1f, int absolute = 0)
			: base(startTime, endTime)
		{
			Percent = percent;
			Absolute = absolute;
		}
	
		public override bool Serialize(ISerializeContext ctx)
		{
			bool ret = base.Serialize(ctx);
			ret &= ctx.SerializeValue("Percent", ref Percent, true);
			ret &= ctx.SerializeValue("Absolute", ref Absolute, true);

			if ( !ret && ctx.SerializeMode == ESerializeMode.IN )
				EndTime = DateTime.MinValue;

			return ret;
		}
		
		public override void BeginPromotion()
		{
			GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().OnBottlecapModifier();
		}
		
		public override void EndPromotion()
		{
			GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().OnBottlecapModifier();
		}

		public int Apply(int amount)
		{
			// For amount 100, Percent 1.5 and Absolute 10 this gives 160; the defaults of 1 and 0
			// leave the amount unchanged.
			return Mathf.RoundToInt(amount * Percent + Absolute);
		}

		public static BottlecapPurchaseBonus FindBest(List<PromotionInfo> list, int amount)
		{
			BottlecapPurchaseBonus best = null;
			// A bonus is chosen only if it strictly beats both the unmodified amount and every
			// earlier candidate, so ties keep the first and null means nothing raises the amount.
			// For example, with amount 100, bonuses giving 110 and 120 pick the second.
			int bestAmount = amount;

			foreach ( BottlecapPurchaseBonus bonus in list )
			{
				if ( bonus.Apply(amount) > bestAmount )
				{
					bestAmount = bonus.Apply(amount);
					best = bonus;
				}
			}

			return best;
		}

		public static int ApplyBest(List<PromotionInfo> list, int amount)
		{
			BottlecapPurchaseBonus best = FindBest(list, amount);

			if ( best == null )
				return amount;

			return best.Apply(amount);
		}
		
		public static int ApplyBest(int amount)
		{
			return ApplyBest(GameObject.Find("Monetization").GetComponent<PromotionManager>().GetActivePromotions(),
			                 amount);
		}
	}

	private bool bStarted;

	private List<PromotionInfo> Promotions = new List<PromotionInfo>();
	private List<PromotionInfo> QueuedPromotions = new List<PromotionInfo>();
	private List<PromotionInfo> ActivePromotions = new List<PromotionInfo>();

	public void AddPromotion(PromotionInfo info)
	{
		if ( info.GetEndTime().ToUniversalTime() < UberNet.UtcNow )
			return;

		Promotions.Add(info);

		if ( info.GetStartTime() < UberNet.UtcNow )
			StartPromotion(info);
		else
			QueuePromotion(info);
	}

	static void InsertBegin(List<PromotionInfo> list, PromotionInfo info)
	{
		// Puts the entry before the first one starting at or after it, which keeps ascending start
		// order with new entries ahead of equal ones.
		int index = list.FindIndex(p => p.GetStartTime() >= info.GetStartTime());
		if ( index == -1 )
			list.Add(info);
		else
			list.Insert(index, info);
	}
	
	static void InsertEnd(List<PromotionInfo> list, PromotionInfo info)
	{
		int index = list.FindIndex(p => p.GetEndTime() >= info.GetStartTime());
		if ( index == -1 )
			list.Add(info);
		else
			list.Insert(index, info);
	}

	void StartPromotion(PromotionInfo info)
	{
		QueuedPromotions.Remove(info);
		InsertEnd(ActivePromotions, info);

		info.BeginPromotion();
	}

	void QueuePromotion(PromotionInfo info)
	{
		InsertEnd(QueuedPromotions, info);
	}

	void EndPromotion(PromotionInfo info)
	{
		ActivePromotions.Remove(info);
		Promotions.Remove(info);

		info.EndPromotion();
	}

	IEnumerator DoUpdate()
	{
		bStarted = true;

		while ( true )
		{
			// Both loops look only at index 0 and stop at the first entry not yet due, so they
			// depend on the order in which the lists were built.
			while ( QueuedPromotions.Count > 0 && QueuedPromotions[0].GetStartTime().ToUniversalTime() < UberNet.UtcNow )
				StartPromotion(QueuedPromotions[0]);
			
			while ( ActivePromotions.Count > 0 && ActivePromotions[0].GetEndTime().ToUniversalTime() < UberNet.UtcNow )
				EndPromotion(ActivePromotions[0]);

			yield return new WaitForSeconds(10.0f);
		}
	}

	void LoadComplete()
	{
		// The flag keeps repeated LoadComplete calls from starting more than one update loop.
		if ( !bStarted )
			StartCoroutine(DoUpdate());
	}

	public List<PromotionInfo> GetActivePromotions()
	{
		return ActivePromotions;
	}
	
	#region ISerializable implementation
	private List<string> promotionTypes;

	public virtual bool Serialize(ISerializeContext ctx)
	{
		bool ret = true;

		// Save the class names so we can keep our inheritors straight.
		promotionTypes = Promotions.ConvertAll(x => x.GetType().FullName);
		IList<string> types = promotionTypes;
		ret &= ctx.SerializeList<string>("PromotionTypes", ref types, true);

		// Then serialize the actual classes.
		IList<PromotionInfo> promotions = Promotions;
		// Promotions are written in the same order as their type names, so CreatePromotion can
		// pair each list index with its type.
		ret = ctx.SerializeObjectList<PromotionInfo>("Promotions", ref promotions, CreatePromotion, true);

		return ret;
	}

	/// <summary>
	/// Resolves the stored full type name for this index with Type.GetType and builds it through
	/// Activator.CreateInstance, which needs a public parameterless constructor.
	/// </summary>
	PromotionInfo CreatePromotion(int index)
	{
		// Look up the class type.
		Type t = Type.GetType(promotionTypes[index]);

		// Create that class.
		PromotionInfo info = Activator.CreateInstance(t) as PromotionInfo;

		return info;
	}

	public string SerializedName { get { return "PromotionManager"; } }
	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }
	#endregion
}
