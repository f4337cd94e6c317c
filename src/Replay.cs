/*
 * Records a replay as an ordered list of timed events, a Base64 snapshot of the defending base and
 * a list of super units, and plays it back through a cursor. Events add themselves through
 * AddEvent while recording, and an end event goes to the front through AddEventBeginning. Playback
 * calls StartPlaying, reads NextEvent and calls IncrementEvent once that event has fired.
 * LoadBaseDataIn rebuilds the base from the snapshot, so it needs one from SerializeBaseDataOut or
 * from Serialize reading it in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Replay : ISerializable {
	private List<ReplayEvent> events = new List<ReplayEvent>();
	public IList<SuperUnit> superUnits = new List<SuperUnit>();
	private List<string> eventTypes;
	private string enemyBaseData;
	public System.DateTime timestamp;
	/// <summary>
	/// Index of the next event to play; StartPlaying sets it back to 0.
	/// </summary>
	int nextEventIndex;
	
	public Replay()
	{
		
	}
	
	public ReplayEvent NextEvent
	{
		// Gives null once the cursor passes the last event, which is how playback finds its end.
		get {return nextEventIndex < events.Count ? events[nextEventIndex] : null;}
	}
	
	public void IncrementEvent()
	{
		++nextEventIndex;
	}
	
	internal void AddEvent(ReplayEvent evt) {
		if(events.Count == 0 && evt is ReplayEventTarget) {
			// Don't add a target event to the beginning
			return;
		}
		events.Add(evt);
	}
	
	internal void AddEventBeginning(ReplayEventEnd evt) {
		if(events.Count > 0)
		{
			// The end event takes the first event's offset, so it is due as soon as playback
			// begins; with no events it keeps its own offset.
			evt.SetTimeOffset = events[0].GetTimeOffset;
		}
		events.Insert(0, evt);
	}
	
	public bool IsEmpty
	{
		get {return events.Count <= 0;}
	}
	
	public void SerializeBaseDataOut()
	{
		JSONSerializeOut serializer = new JSONSerializeOut();
		PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();
		
		serializer.BeginSerializeOut();
		player.Serialize(serializer, true);
		serializer.EndSerializeOut(out enemyBaseData);
		// The JSON is stored as Base64 of its ASCII bytes; LoadBaseDataIn undoes these steps in
		// reverse order.
		System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
		byte[] bData = encoder.GetBytes(enemyBaseData);
		enemyBaseData = System.Convert.ToBase64String(bData);
	}
	
	public bool LoadBaseDataIn()
	{
		System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
		byte[] bData = System.Convert.FromBase64String(enemyBaseData);
		string decodedData = encoder.GetString(bData);
		
		JSONSerializeIn serializer = new JSONSerializeIn();
		PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();
		// Tasks are processed only when both the parse and the player's own read succeed.
		if(serializer.BeginSerializeIn(decodedData) && player.Serialize(serializer, true))
		{
			player.GetComponent<TaskManager>().ProcessSerializedTasks();
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void SetSuperUnits(IList<SuperUnit> supers) {
		superUnits = supers;
	}
	
	public void StartPlaying()
	{
		nextEventIndex = 0;
	}
	
	// Serializable
	public virtual bool Serialize(ISerializeContext ctx)
	{
		bool bValid = true;

		IList<ReplayEvent> nextEvents = events;
		// Type names are listed in the same order as the events, so that CreateEmptyEvent can pick
		// the class for each index when reading.
		eventTypes = events.ConvertAll(x => x.GetType().FullName);
		IList<string> nextEventTypes = eventTypes;
		
		
		bValid = ctx.SerializeList("eventtypes", ref nextEventTypes, true) && bValid;
		bValid = ctx.SerializeObjectList("events", ref nextEvents, CreateEmptyEvent, true) && bValid;
		bValid = ctx.SerializeValue("basedata", ref enemyBaseData, true) && bValid;
		if(ctx.SerializeMode == ESerializeMode.IN)
		{
			// Super unit tasks are skipped only while reading, and the flag is cleared again right
			// after the list.
			SuperUnit.DisableTaskSerialization = true;
		}
		bValid = ctx.SerializeObjectList("superunits", ref superUnits, CreateSuperUnit, true) && bValid;
		if (ctx.SerializeMode == ESerializeMode.IN)
		{
			SuperUnit.DisableTaskSerialization = false;
		}
		// This result is not folded into bValid, so a missing timestamp does not fail the read.
		ctx.SerializeValue("timestamp", ref timestamp, false);
		
		return bValid;
	}
	
	ReplayEvent CreateEmptyEvent(int index)
	{
		System.Type eventType = System.Type.GetType(eventTypes[index]);
		// Unknown names and types that are not ReplayEvent give null instead of an instance.
		if(eventType == null || !typeof(ReplayEvent).IsAssignableFrom(eventType))
		{
			return null;
		}
		ReplayEvent evt = System.Activator.CreateInstance(eventType) as ReplayEvent;
		return evt;
	}

	SuperUnit CreateSuperUnit(int index) {
		SuperUnit unit = new SuperUnit();
		return unit;
	}
	
	public string SerializedName { get { return "Replay"; } }
	
	public bool SerializedDataMissingIsError {
		get { return true; }
	}
	
	public bool CanSerializeOut {
		// A replay with no events is not written out.
		get { return events.Count > 0; }
	}
}
