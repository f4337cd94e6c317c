/*
 * Static NPC defense missions plus their saved completion state. Serialize writes the names of
 * completed missions and, when reading, marks each mission whose internalName matches as
 * Completed. CompleteMission is the in-game path that sets the flag and adds the name once.
 * SaveData separately serializes a task list and a ticket count, discarding the whole list if any
 * task fails validation. Update offers an inspector switch to start one mission against the
 * player.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using P31RestKit;

/// <summary>
/// Holds the static data for computer controlled defense on NPC maps.
/// </summary>
public class NPCDefenseData : MonoBehaviour, ISerializable
{
	[System.Serializable]
	public class NPCDefenseAction
	{
		public enum DefenseActionType
		{
			SPAWN_UNIT,	
			TOWER_BOMB,
			CLEAN_PATH,
			PAUSE,
		}
		
		public DefenseActionType actionType;
		
		public CardInfo card;
		public int repeatCount;
		public float extraData;
		public float repeatDelay = 0.3f;
	}

	[System.Serializable]
	public class NPCDefenseMission
	{
		public Texture2D Portrait;
		public string internalName; // mission internal name, used for reference
		public string MissionLocKey; // used to look up the mission and it's description;  		
		public int RequiredTickets = 0; // additional tickets required to win the match
		
		public NPCDefenseAction[] Actions;
		
		internal bool Completed;
		public bool bCompleted{get{ return Completed;}}
		
		/// <summary>
		/// Looks up the scene object named NPCDefenseData so the name also enters the list that
		/// gets saved.
		/// </summary>
		public void Complete()
		{
			GameObject.Find( "NPCDefenseData" ).GetComponent<NPCDefenseData>().CompleteMission( this );
		}
		
		public string DisplayName
		{
			get{ return Localization.instance.Get( MissionLocKey + "Name" ); }
		}
		
		public string LocalizedDesc
		{
			get{ return Localization.instance.Get( MissionLocKey + "Desc" ); }
		}
	}

	public class SaveData : ISerializable
	{
		public List<Task> tasks;
		public int ticketsEarned;

		string name;

		public SaveData(string inName)
		{
			name = inName;
		}

		public bool Serialize (ISerializeContext ctx)
		{
			if( ctx.SerializeMode == ESerializeMode.IN )
			{
				// Reading starts from an empty list because CreateTaskObject appends to it by
				// index.
				tasks = new List<Task>();
			}
			
			IList<Task> temp = tasks;
			bool success;
			
			try
			{
				success = ctx.SerializeObjectList<Task>( "tasks", ref temp, CreateTaskObject, true );
				if( !success )
				{
					throw new System.Exception( "Failed to serialize third-party task" );
				}
				
				ctx.SerializeValue<int>( "ticketsEarned", ref ticketsEarned, true );
				
				foreach( Task task in tasks )
				{
             DateTime currentTime = UberNet.UtcNow;  // Saves on issues with DateTime.Now's use of the local time zone.
					// Every task must be labelled Damage and finish no more than 10 seconds after
					// now; one ending 15 seconds from now throws, and the whole list is dropped.
					if( task.TaskLabel != "Damage" || task.CompletesAtWhatTime > currentTime.AddSeconds( 10 ))
					{
						throw new System.Exception( "Invalid 3rd party task " + task.CompletesAtWhatTime + ", " + currentTime );
					}
				}
			}
			catch( System.Exception e )
			{
				print( "NPCDefenseData.SaveData threw exception, ignoring data: " + e.Message );
				// A failed read or check leaves tasks null, which makes Serialize return false.
				tasks = null;
			}
			
			return (tasks != null);
		}

		#region ISerializable implementation

		public bool SerializedDataMissingIsError {
			get{ return true; }
		}

		public bool CanSerializeOut {
			get { return true; }
		}

		public string SerializedName {
			get { return name; }
		}
		
		public ISerializable CreateTaskObject( int index )
		{
			// Only the next index is accepted: with 2 tasks held, index 2 adds a third, and any
			// other index gets null.
			if( index == tasks.Count )
			{
				tasks.Add( new Task() );
				return tasks[ index ];
			}
			return null;
		}

		#endregion
	}
	
	public NPCDefenseMission[] Missions;
	private IList<string> MissionsCompleted = new List<string>();
	
	public bool bDebugStartMission = false;
	public int nDebugMission = 0;

	void Update()
	{
		// The switch starts its mission once the player's base has loaded.
		if( bDebugStartMission && !PlayerManager.IsLoading && GameObject.Find( "Player" ).GetComponent<PlayerManager>().Buildings.Count > 0 )
		{
			// Cleared first so the mission starts only once; nDebugMission must be a valid index
			// into Missions.
			bDebugStartMission = false;
			GameObject.Find( "Player" ).GetComponent<ArmyManager>().DefendFromNPC( Missions[ nDebugMission ] );
		}
	}

	#region ISerializable implementation

	public bool Serialize (ISerializeContext ctx)
	{
		bool success = ctx.SerializeList<string>( "Completed", ref MissionsCompleted, true );
		
		if( ctx.SerializeMode == ESerializeMode.IN )
		{
			foreach( string missionName in MissionsCompleted )
			{
				// Copied into a local that the Find predicate captures; names with no matching
				// mission are skipped.
				string thisMissionRef = missionName;
				NPCDefenseMission mission = Array.Find< NPCDefenseMission >( Missions, ( NPCDefenseMission m ) => { return m.internalName == thisMissionRef; } );
				if( mission != null )
				{
					mission.Completed = true;
				}
			}
		}
		
		// Only the list serialization's result is returned; names that match no mission do not
		// affect it.
		return success;
	}
	
	public void CompleteMission( NPCDefenseMission mission )
	{
		mission.Completed = true;
		// The Contains check keeps each name in the saved list once.
		if( !MissionsCompleted.Contains( mission.internalName ) )
		{
			MissionsCompleted.Add( mission.internalName );
		}
	}

	public bool SerializedDataMissingIsError {
		get{ return true; }
	}

	public bool CanSerializeOut {
		get { return true; }
	}

	public string SerializedName {
		get { return "Defense"; }
	}
	#endregion
}
