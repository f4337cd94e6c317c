/*
 * Applies temporary modifiers to numeric fields or properties of components on a target object,
 * reached through reflection. Each mod is indexed by its source id in ActiveMods and by each
 * member it changes in ModsByStat, while StatDefaults keeps each member's value from before its
 * first mod arrived. Each add or removal rebuilds the member from that default and the mods still
 * listed for it. A member's default is dropped once it has no mods left, and subclasses decide
 * through CreateMod how mods are built and expire.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

	public abstract class TempModTargetBase : MonoBehaviour
	{
		public bool bDebugSpew = false;

		public Dictionary<string, List<TempModBase>> ActiveMods;
		public Dictionary<MemberInfo, List<TempModBase>> ModsByStat;

		public Dictionary<MemberInfo, double> StatDefaults;

		public GameObject TargetObjectOverride = null;
		/// <summary>
		/// Logging needs both the flag and a debug build, so release builds stay quiet even with
		/// the flag set.
		/// </summary>
		public bool DebugSpew
		{
			get { return bDebugSpew && Debug.isDebugBuild; }
		}

		public GameObject TargetObject
		{
			get { return TargetObjectOverride == null ? gameObject : TargetObjectOverride; }
		}

		// Use this for initialization
		protected virtual void Awake()
		{
			ActiveMods = new Dictionary<string, List<TempModBase>>();	// This is a list of all of our current mods, keyed by SourceId.
			ModsByStat = new Dictionary<MemberInfo, List<TempModBase>>();	// This is a list of all of our current mods, keyed by ComponentType.ComponentMemeber
			StatDefaults = new Dictionary<MemberInfo, double>();	// This is the undecorated value of the stat that mods are effecting.
		}

		public bool HasMod(TempModSpec spec)
		{
			return ActiveMods.ContainsKey(spec.FullSourceId);
		}

		protected void AddMod(TempModSpec spec, TempModBase mod)
		{
			List<TempModBase> modsWithSource;
			// The first mod from a source creates its list; later mods from that source follow the
			// stacking rule: REPLACE clears earlier mods from that source on the members this mod
			// touches, IGNOREDUPLICATES drops the new mod, and any other type appends it.
			if (!ActiveMods.TryGetValue(mod.SourceId, out modsWithSource))
			{
				modsWithSource = new List<TempModBase>(1);
				ActiveMods.Add(mod.SourceId, modsWithSource);
			}
			else
			{
				if (mod.Spec.StackingType == TempModSpec.eStacking.REPLACE)
				{
					// Passing true keeps the emptied source list in ActiveMods, so modsWithSource
					// is still the registered list the new mod is added to.
					RemoveAllMods(mod, true);
				}
				else if (mod.Spec.StackingType == TempModSpec.eStacking.IGNOREDUPLICATES)
				{
					return;
				}
			}

			modsWithSource.Add(mod);

			for (int i = 0; i < mod.ResolvedMemberInfos.Count; i++)
			{
				MemberInfo info = mod.ResolvedMemberInfos[i];

				List<TempModBase> modsWithStat;
				// The default is captured only when a member gains its first mod and before this
				// mod changes it, so recalculation starts from the value the member had before any
				// listed mod applied.
				if (!ModsByStat.TryGetValue(info, out modsWithStat))
				{
					if (DebugSpew)
					{
						print("Setting default stat" + info);
					}

					StatDefaults[info] = GetDefaultStat(mod,i);

					modsWithStat = new List<TempModBase>();
					ModsByStat.Add(info, modsWithStat);
				}

				modsWithStat.Add(mod);
			}
            		
			if (!string.IsNullOrEmpty(spec.MessageToBroadcast))
			{
				// True is sent on add and false on removal, so receivers up the hierarchy can tell
				// the two apart.
				TargetObject.SendMessageUpwards(spec.MessageToBroadcast, true, SendMessageOptions.DontRequireReceiver);
			}

			RecalculateStat(mod);
		}

		public void AddMod(TempModSpec modSpec, string SourceId)
		{
			if (TargetObject.GetComponent(modSpec.ComponentType) == null)
			{
				// Unit doesn't have the appropriate component
				return;
			}

			// A spec whose SourceId is "auto" is keyed by the caller's id plus its suffix, e.g.
			// "Card" with suffix "Slow" gives "Card.Slow"; other specs use their own FullSourceId.
			string modSourceId = modSpec.SourceId == "auto" ? SourceId + "." + modSpec.SourceSuffix : modSpec.FullSourceId;

			if (DebugSpew)
			{
				print("TempModTarget.AddMod: " + name + ", " + SourceId + 
				      " (" + modSpec + ") full: " + modSourceId);
			}
			TempModBase mod = CreateMod(modSpec, modSourceId);

			AddMod(modSpec, mod);
		}

		public void AddCardMod(CardTempModEffect effector)
		{
			AddMod(effector.Mod, effector.name);
		}

		public void AddOtherMod(TempModParam param)
		{
			AddMod(param.mod, param.source);
		}

		public void AddCollisionMod(TempModParam param)
		{
			AddOtherMod(param);
		}

		protected abstract TempModBase CreateMod(TempModSpec modSpec, string fullSourceId);

		public void RemoveMod(TempModBase mod)
		{
			string sourceId = mod.SourceId;

			if (DebugSpew)
			{
				print("TempModTarget.RemoveMod: " + name + ", " + sourceId);
			}

			List<TempModBase> modsWithSource;

			// Only mods whose source id is still in ActiveMods are unlinked, recalculated,
			// announced and passed to OnRemoved.
			if (ActiveMods.TryGetValue(sourceId, out modsWithSource))
			{
				for (int i = 0; i < mod.ResolvedMemberInfos.Count; i++)
				{
					MemberInfo info = mod.ResolvedMemberInfos[i];
					List<TempModBase> modsWithStat;
					if (ModsByStat.TryGetValue(info,out modsWithStat))
					{
						modsWithStat.Remove(mod);
					}

					if (modsWithSource.Remove(mod) && modsWithSource.Count == 0)
					{
						ActiveMods.Remove(mod.SourceId);
					}
                    
					// Recalculation happens after the mod has left the member's list, so the value
					// reflects only the remaining mods, and with none left it returns to the
					// captured default before that default is discarded.
					RecalculateStat(mod, i);

					if (modsWithStat.Count == 0)
					{
						if (DebugSpew)
						{
							print("Removing default stat" + info);
						}
						ModsByStat.Remove(info);
						StatDefaults.Remove(info);
					}
				}

				if (!string.IsNullOrEmpty(mod.Spec.MessageToBroadcast))
				{
					TargetObject.SendMessageUpwards(mod.Spec.MessageToBroadcast, false, SendMessageOptions.DontRequireReceiver);
				}

				mod.OnRemoved();
			}
		}

		public void RemoveAllMods(TempModBase sourceMod, bool bMaintainActiveList = false)
		{
			if (DebugSpew)
			{
				print("RemoveAllMods " + sourceMod);
			}
			Dictionary<TempModBase, bool> ModsToRemove = new Dictionary<TempModBase, bool>();
			Dictionary<MemberInfo, bool> ModStatsToRemove = new Dictionary<MemberInfo, bool>();

			foreach (MemberInfo info in sourceMod.ResolvedMemberInfos)
			{
				List<TempModBase> modsWithStat;
				if (ModsByStat.TryGetValue(info, out modsWithStat))
				{
					foreach (TempModBase mod in modsWithStat)
					{
						if (mod.SourceId == sourceMod.SourceId)
						{
							ModsToRemove[mod] = true;

							List<TempModBase> modsWithSource;
							if (ActiveMods.TryGetValue(sourceMod.SourceId, out modsWithSource))
							{
								modsWithSource.Remove(mod);
								if (!bMaintainActiveList && modsWithSource.Count == 0)
								{
									ActiveMods.Remove(sourceMod.SourceId);
								}
							}
						}
					}

					foreach (TempModBase mod in ModsToRemove.Keys)
					{
						modsWithStat.Remove(mod);
						mod.OnRemoved();
					}

					if (modsWithStat.Count == 0)
					{
						ModStatsToRemove[info] = true;
					}
				}
			}

			// Recalculation runs before defaults are dropped, because RecalculateStat reads
			// StatDefaults for each member; a member with no mods left falls back to its captured
			// default.
			foreach (TempModBase mod in ModsToRemove.Keys)
			{
				RecalculateStat(mod);
			}

			foreach (MemberInfo info in ModStatsToRemove.Keys)
			{
				if (DebugSpew)
				{
					print("Removing default stat" + info);
				}
				ModsByStat.Remove(info);
				StatDefaults.Remove(info);
			}
			

		}

		/// <summary>
		/// Reads the member from the component at the same index; the boxed value must be a double
		/// for the cast, and 0 is returned if the member is neither field nor property.
		/// </summary>
		protected double GetDefaultStat(TempModBase mod, int index)
		{
			FieldInfo field = mod.ResolvedMemberInfos[index] as FieldInfo;

			if (field != null)
			{
				double value = (double)field.GetValue(mod.TargetComponents[index]);
				return value;
			}
			else
			{
				PropertyInfo property = mod.ResolvedMemberInfos[index] as PropertyInfo;
				if (property != null)
				{
					double value = (double)property.GetValue(mod.TargetComponents[index], null);
					return value;
				}
			}

			print("Could not find default stat " + mod.Spec.ComponentType + "." + mod.Spec.ComponentMember);

			return 0;
		}

		/// <summary>
		/// Writes val as a boxed double; returns false when there is no member or it is neither a
		/// field nor a property.
		/// </summary>
		private bool SetStat(MemberInfo info, Component comp, double val)
		{
			if (info == null)
			{
				return false;
			}
			
			FieldInfo field = info as FieldInfo;

			if (field != null)
			{
				field.SetValue(comp, val);
				return true;
			}
			else
			{
				PropertyInfo property = info as PropertyInfo;
				if (property != null)
				{
					property.SetValue(comp, val, null);
					return true;
				}
			}

			return false;
		}

		private void RecalculateStat(TempModBase inMod)
		{
			for (int i = 0; i < inMod.TargetComponents.Length; i++)
			{
				RecalculateStat(inMod, i);
			}
		}

		private void RecalculateStat(TempModBase inMod, int index)
		{
			MemberInfo info = inMod.ResolvedMemberInfos[index];
			Component comp = inMod.TargetComponents[index];

			List<TempModBase> modsWithStat;

			double defaultStat = StatDefaults[info];
			double sumDelta = 0;
			double multDelta = 1;

			if (ModsByStat.TryGetValue(info, out modsWithStat))
			{

				if (DebugSpew)
				{
					print("RecalculateStat " + inMod.Spec + " " + modsWithStat.Count);
				}

				foreach (TempModBase mod in modsWithStat)
				{
					if (mod.Spec.CompositeType == TempModSpec.eCompositing.MULTIPLICATIVE)
					{
						// Multipliers compound: two mods with Delta 0.5 scale the value by 1.5 ×
						// 1.5 = 2.25.
						multDelta *= 1 + mod.Spec.Delta;
					}
					else
					{
						sumDelta += mod.Spec.Delta;
					}
				}

				// Additive deltas apply before multipliers, whatever order the mods arrived in.
				// For example, a default of 10 with +5 and a multiplicative 1 (×2) gives (10+5)×2 = 30.
				defaultStat = (defaultStat + sumDelta) * multDelta;
			}
			else if (DebugSpew)
			{
				print("RecalculateStat " + inMod.Spec + " - no mods");
			}
			 
			SetStat(info, comp, defaultStat);
		}


	}
