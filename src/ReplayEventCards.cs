/*
 * Records a card played at a position, and replays it by looking the card up by name and calling
 * its replay use at the same spot.
 */
using UnityEngine;

public class ReplayEventCards : ReplayEvent
{
	protected string CardName;
	protected Vector3 TargetPos;
	
	public ReplayEventCards() : base() {
		// Used when reading; Serialize then fills in the name and position.
		CardName = string.Empty;
	}

	/// <summary>
	/// This also runs the parameterless base constructor, so the event is timed and added to the
	/// replay while recording.
	/// </summary>
	public ReplayEventCards(string cardName, Vector3 targetPos)
	{
		CardName = cardName;
		TargetPos = targetPos;
	}
	
	public override bool Fire()
	{
		GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.ATTACK);
		var card = CardLibrary.StringToCardChecked(CardName);
		
		var usage = card.GetComponent<CardBaseUsage>();
		usage.ReplayUse(TargetPos);
		return true;
	}
	
	public override bool Serialize(ISerializeContext ctx)
	{
		bool bValid = true;
		
		bValid = base.Serialize(ctx) && bValid;
		
		bValid = ctx.SerializeValue("CardName", ref CardName, true) && bValid;
		// The position goes through locals so one code path writes them out and, when reading,
		// copies the read values back into TargetPos.
		float x = TargetPos.x;
		float y = TargetPos.y;
		float z = TargetPos.z;
		bValid = ctx.SerializeValue("px", ref x, true) && bValid;
		bValid = ctx.SerializeValue("py", ref y, true) && bValid;
		bValid = ctx.SerializeValue("pz", ref z, true) && bValid;
		TargetPos.x = x;
		TargetPos.y = y;
		TargetPos.z = z;
		return bValid;
	}
}
