/*
 * Expires mods by time since the level loaded: each TempMod records its end time when it is built,
 * and the TempModTarget component checks every frame for mods past that time. Expired mods are
 * gathered into a separate list first because RemoveMod edits the ActiveMods lists, which cannot
 * change while they are being iterated. In normal game mode the component disables itself, so this
 * check does not run.
 */
using UnityEngine;
using System.Collections.Generic;

	public class TempMod : TempModBase
	{
		private float Expiration;

		public TempMod(TempModTarget inTarget, TempModSpec spec, string inSourceId)
			: base(inTarget, spec, inSourceId)
		{
			// Duration counts from creation: a mod made at 30.0s with Duration 5 expires once
			// timeSinceLevelLoad reaches 35.0.
			Expiration = Time.timeSinceLevelLoad + (float)spec.Duration;
		}

		public override bool IsExpired
		{
			get { return (Expiration <= Time.timeSinceLevelLoad); }
		}
	}
	[AddComponentMenu("_PROJECT/Scripts/Cards/TempModTarget")]
public class TempModTarget : TempModTargetBase
	{

		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();

			if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
			{
				enabled = false;
			}
		}

		protected override TempModBase CreateMod(TempModSpec modSpec, string fullSourceId)
		{
			return new TempMod(this, modSpec, fullSourceId);
		}	
		
		// Update is called once per frame
		public void Update()
		{
			// Find all the mods that have expired
			List<TempModBase> exiredMods = new List<TempModBase>();

			foreach (List<TempModBase> modList in ActiveMods.Values)
			{
				foreach (TempModBase mod in modList)
				{
					if (mod.IsExpired)
					{
						exiredMods.Add(mod);
					}
				}
			}

			// Now remove all of them.
			foreach (TempModBase mod in exiredMods)
			{
				RemoveMod(mod);
			}

		}

		private void AddPersistentModForAttack(TempModBase inMod)
		{
			inMod.Spec.SourceId = inMod.SourceId;
			AddMod(inMod.Spec, inMod.SourceId);
		}

		private void HealthDepleted()
		{
			enabled = false;
		}
	}
