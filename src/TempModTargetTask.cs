/*
 * Expires mods through task timers and saves them with the game. Each TempModTask owns a Task that
 * calls TaskComplete when its duration ends, which clears the task and asks its TempModTargetTask
 * to remove the mod. Saving writes each active mod's task reference, spec and source id. Loading
 * builds empty mods, lets the serializer fill them, reattaches each to this target and re-adds it
 * through AddMod when the component is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

	public class TempModTask : TempModBase, ISerializable, ITaskable
	{
		Task task;


		public TempModTask(TempModTargetTask inTarget, TempModSpec spec, string inSourceId)
			: base(inTarget, spec, inSourceId)
		{
			task = new Task((float)spec.Duration, this);

			if (inTarget.DebugSpew)
			{
				MonoBehaviour.print("Created Task " + spec.Duration + ", " + task.CompletesAtWhatTime);
			}
		}


		/// <summary>
		/// Used by CreateModForSerialization; spec, source id, task and target are set afterwards
		/// through Serialize, TaskLoaded and SetTarget.
		/// </summary>
		public TempModTask()
        {

		}
		
		public override bool IsExpired
		{
			// A mod counts as expired once its task has completed or been aborted and cleared.
			get { return (task == null); }
		}

		public void TaskComplete(Task inTask)
		{
			// Callbacks from any task other than the one this mod holds are ignored.
			if (task == inTask)
			{
				task = null;
				(Target as TempModTargetTask).ExpireMod(this);
			}
		}

		public void TaskLoaded(Task inTask)
		{
			task = inTask;
		}

		public void ReportPendingTasks(List<Task> pending)
		{
			if (task != null)
			{
				pending.Add(task);
			}
		}

		public void SetTarget(TempModTargetTask target)
		{
			Target = target;
		}

		#region implemented members of ISerializable

		public int SerializedReferenceId {
			get;
			set;
		}

        public string SerializedName
        {
            get { return "TempMod"; }
        }
		
		public bool Serialize(ISerializeContext ctx) {
			bool success = true;
			success &= Task.taskMan.SerializeTaskRef(this, ctx);

            // An empty Spec is created so that reading in has an object to fill.
            if (Spec == null)
                Spec = new TempModSpec();

            success &= ctx.SerializeObject("Spec", Spec);
            success &= ctx.SerializeValue("SourceId", ref SourceId);


			return success;
		}

		public bool SerializedDataMissingIsError {
			get {
				return true;
			}
		}

		public bool CanSerializeOut {
			get {
				return true;
			}
		}

		/// <summary>
		/// Aborts the pending task so a mod removed early, for example by REPLACE stacking, does
		/// not later call back into its target.
		/// </summary>
		public override void OnRemoved() {
			if(task != null) {
				task.AbortTask();
				task = null;
			}
		}		
		#endregion
	}
	// This mod target will expire mods based on a task timer.
	[AddComponentMenu("_PROJECT/Scripts/Cards/TempModTargetTask")]
	public class TempModTargetTask : TempModTargetBase, ISerializable
	{
		public TempModTargetTask()
		{
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override TempModBase CreateMod(TempModSpec modSpec, string fullSourceId)
		{
			return new TempModTask(this, modSpec, fullSourceId);
		}	

		public void ExpireMod(TempModBase mod)
		{
			RemoveMod(mod);
		}

		#region implemented abstract members of ISerializable

		public string SerializedName
        {
			get { return ((TargetObject == null) ? string.Empty : TargetObject.name) + "TempModTargetTask"; }
		}

		public bool SerializedDataMissingIsError {
			get {
				return false;
			}
		}

		public bool CanSerializeOut {
			get {
				// Only targets holding active mods are saved.
				return ActiveMods.Count > 0;
			}
		}


		public bool Serialize(ISerializeContext ctx)
		{
			bool success = true;

            List<TempModTask> tempMods = new List<TempModTask>();
			IList<TempModTask> list = tempMods;

			switch(ctx.SerializeMode)
			{
				case ESerializeMode.OUT:

					foreach(List<TempModBase> mods in ActiveMods.Values)
					{
						foreach (TempModBase mod in mods)
						{
							tempMods.Add(mod as TempModTask);
						}
					}

					if (tempMods.Count > 0)
					{
						success &= ctx.SerializeObjectList<TempModTask>("TempMods", ref list, CreateModForSerialization);
					}
					break;
				case ESerializeMode.IN:
				default:
                    if (ctx.SerializeObjectList<TempModTask>("TempMods", ref list, CreateModForSerialization, false))
					{
	                    foreach (TempModTask mod in tempMods)
	                    {
	                        mod.SetTarget(this);
	                        if (enabled)
	                        {
	                            // Loaded mods go through the normal add path so their defaults,
	                            // stat values and broadcasts are rebuilt.
	                            AddMod(mod.Spec, mod);
	                        }
	                    }
					}
	                break;
			}


			return success;
		}

		#endregion

        TempModTask CreateModForSerialization(int index)
        {
            return new TempModTask();
        }	
	}
