/*
 * Tracks the player's one active shield and the cooldowns on buying each shield duration.
 * CheckShieldsImpl waits for a login and a session and fetches the server's shields. It asks the
 * server to remove those with no expiry and all but the latest-expiring one, keeps that one as the
 * current shield, and then sets bReady. AddShieldImpl waits on bReady before requesting a new
 * shield. BuyShield spends currency, requests a shield and starts a cooldown keyed by its duration
 * in seconds. Only the cooldowns are serialized, and only while an unexpired one remains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ShieldManager : MonoBehaviour, ISerializable {

	public Dictionary<string, System.DateTime> Cooldowns = new Dictionary<string, System.DateTime>();

	/// <summary>
	/// Set once CheckShieldsImpl finishes; AddShieldImpl waits on it before requesting a shield.
	/// </summary>
	private bool bReady = false;
	private UberNet.ShieldInfo currentShield = null;

	/// <summary>
	/// Null when no shield is tracked or the tracked shield has no expiry time.
	/// </summary>
	public System.DateTime? ShieldExpiration {
		get {
			if(currentShield == null)
				return null;
			return currentShield.ExpireTime;
		}
	}

	// Use this for initialization
	void Start () {
		StartCoroutine(CheckShieldsImpl());
	}

	public void CheckShields() {
		StartCoroutine(CheckShieldsImpl());
	}

	private IEnumerator CheckShieldsImpl() {
		// Polls once per frame until both a login and a session exist.
		while(!UberNet.IsLoggedIn || !UberNet.HasSession) {
			yield return 0;
		}

		List<UberNet.ShieldInfo> shields = new List<UberNet.ShieldInfo>();
		yield return StartCoroutine(UberNet.GetShields(shields, null));

		// Reset, remove all but latest shield
		currentShield = null;
		UberNet.ShieldInfo longestShield = null;
		bool bSkipExtraShieldCheck = GameObject.Find("Player").GetComponent<PlayerManager>().bSkipExtraShieldCheck;
		bSkipExtraShieldCheck = false;
		// Walks backward so RemoveAt does not skip entries.
		for(int i=shields.Count - 1;i>=0;i--) {
			UberNet.ShieldInfo shield = shields[i];

			// A shield with no expiry is removed on the server and dropped from the list.
			if(shield.ExpireTime == null) {
				// never expire, just remove it
				if(!bSkipExtraShieldCheck) {
					StartCoroutine(UberNet.RemoveShield(shield.ID));
					shields.RemoveAt(i);
					bSkipExtraShieldCheck = false;
				}
			} else {
				// remove the shorter shield
				if(longestShield == null || (longestShield.ExpireTime != null && longestShield.ExpireTime < shield.ExpireTime))
				{
					if (longestShield != null) {
						StartCoroutine(UberNet.RemoveShield(longestShield.ID));
					}
					longestShield = shield;
				}
				else
				{
					StartCoroutine(UberNet.RemoveShield(shield.ID));
				}
			}
		}

		if(longestShield != null) {
			currentShield = longestShield;
			shields.RemoveAll(s => s != longestShield);
		}


		if(bSkipExtraShieldCheck)
		{
			StartCoroutine(UberNet.AddShield(-1, null, null));
		}
		bReady = true;
	}

	public void AddShield(int hours) {
		if(!UberNet.IsLoggedIn)
			return;
		// Hours become seconds, so 24 requests 86400.
		StartCoroutine(AddShieldImpl(hours));
	}

	private IEnumerator AddShieldImpl(int hours) {
		UberNet.ShieldInfo newShield = new UberNet.ShieldInfo();

		// Waits for the startup check and a session.
		while(!bReady || !UberNet.HasSession) {
			yield return 0;
		}

		yield return StartCoroutine(UberNet.AddShield(hours * 3600, null, newShield));

		// A non-null ID means the server created the shield.
		if(newShield.ID != null) {
			if(currentShield == null) {
				currentShield = newShield;
			} else {
				// Only a later-expiring shield replaces the current one; otherwise the current one
				// stays tracked.
				if(currentShield.ExpireTime != null && newShield.ExpireTime != null && currentShield.ExpireTime < newShield.ExpireTime) {
					// Our shield expires sooner. Remove it.
					StartCoroutine(UberNet.RemoveShield(currentShield.ID));	// We do not need to wait for the remove
					currentShield = newShield;
				}
			}
		}
	}

	private void ClearShields() {
		if (currentShield != null) {
			// The server removal is not awaited; the shield is forgotten locally at once.
			StartCoroutine(UberNet.RemoveShield(currentShield.ID));
		}

		currentShield = null;
	}

	void EnablePlayer(bool bEnable) {
		GetComponent<UIPanelReferences>().ShieldButton.SetActive(bEnable);
	}


	public IEnumerator BuyShield(int seconds, int cooldown, ModifyCurrencyParam cost, UberNet.BoolWrapper succeeded) {
		// Does nothing outside NORMAL mode, or when the player cannot pay, or while CanBuy blocks
		// this duration.
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) {
			GameCurrencyComponent cc = GetComponent<PlayerManager>().getCurrencyComponent((int)cost.CurrencyType);
			if(cc.CanSpend(cost) && CanBuy(seconds.ToString())) {
				// Waits for pending saves to finish, so the spend and its autosave come after
				// them.
				while(UberNet.performingSaveCount > 0) {
					yield return 0;
				}

				// Currency is spent before the server call, so it is spent even if no shield comes
				// back.
				cc.SendMessage("SpendCurrency",cost);
				GetComponent<PlayerManager>().AutoSave();

				UberNet.ShieldInfo si = new UberNet.ShieldInfo();

				yield return StartCoroutine(UberNet.AddShield(seconds, null, si));

				// Success needs a non-empty ID; only then is the cooldown started, e.g. a cooldown
				// of 3600 blocks that duration for one hour.
				if(si.ID != null && si.ID != string.Empty) {
					succeeded.val = true;
					Cooldowns[seconds.ToString()] = UberNet.UtcNow.AddSeconds(cooldown);

					// The new shield becomes current only if none is tracked or it expires later.
					if(ShieldExpiration == null || (si.ExpireTime != null && si.ExpireTime > ShieldExpiration)) {
						currentShield = si;
					}
				}
				// The purchase event is sent whether or not the shield was created.
				UberNet.PutEventExternal("Purchase.Game.SHIELD"+seconds.ToString()+".BC."+cost.DeltaAmount, "");
			}
		}
	}

	private void UpdateShieldCooldowns() {
		// Copies the keys so entries can be removed while looping.
		List<string> toRemove = new List<string>(Cooldowns.Keys);
		foreach(var key in toRemove) {
			if(Cooldowns[key] < UberNet.UtcNow) {
				Cooldowns.Remove(key);
			}
		}
	}

	/// <summary>
	/// False while a tracked shield is still running, or while the key's cooldown lies in the
	/// future; a key with no entry passes.
	/// </summary>
	public bool CanBuy(string key) {
		if(ShieldExpiration != null && ShieldExpiration.Value > UberNet.UtcNow) {
			return false;
		}
		if(Cooldowns.ContainsKey(key)) {
			var cdt = Cooldowns[key];
			if(cdt > UberNet.UtcNow) {
				return false;
			}
		}
		return true;
	}

	#region ISerializable implementation
	public bool Serialize (ISerializeContext ctx)
	{
		// Loading clears the dictionary, so the lists start empty and are filled by the reads.
		if(ctx.SerializeMode == ESerializeMode.IN) Cooldowns.Clear();
		// Keys and values go out as two parallel lists; the dictionary enumerates both in the same
		// order, so index i pairs them.
		IList<string> keys = new List<string>(Cooldowns.Keys);
		IList<DateTime> vals = new List<DateTime>(Cooldowns.Values);
		ctx.SerializeList<string>("cooldownKeys", ref keys, true);
		ctx.SerializeList<DateTime>("cooldownValues", ref vals, true);
		if(ctx.SerializeMode == ESerializeMode.IN) {
			// Pairing stops at the shorter list.
			for(int i=0;i<keys.Count && i<vals.Count;++i) {
				Cooldowns.Add(keys[i], vals[i]);
			}
		}
		return true;
	}

	public string SerializedName { get { return "ShieldManager"; } }
	public bool SerializedDataMissingIsError { get { return false; } }
	/// <summary>
	/// Expired cooldowns are pruned first, so nothing is written when none remain active.
	/// </summary>
	public bool CanSerializeOut { get { UpdateShieldCooldowns();  return Cooldowns.Count > 0; } }
	#endregion
}
