/*
 * Holds a replay's outcome, whether the attacker won and the tickets won, and hands it to
 * ReplayManager when fired.
 */
using UnityEngine;

public class ReplayEventEnd : ReplayEvent
{
	public ReplayEventEnd() : base() {
		// Defaults for reading; Serialize overwrites both.
		bAttackerWins = true;
		ticketsWon = 0;
	}

	/// <summary>
	/// base(true) puts this event at the front of the current replay, where it takes the first
	/// event's offset.
	/// </summary>
	public ReplayEventEnd(bool attackerwins, int ticketswon) : base(true)
	{
		bAttackerWins = attackerwins;
		ticketsWon = ticketswon;
	}
	
	public float SetTimeOffset
	{
		set { TimeOffset = value;}
	}
		
	public override bool Fire()
	{
		ReplayManager.instance.AttackerWon = bAttackerWins;
		ReplayManager.instance.TicketsWon = ticketsWon;

		return true;
	}
	
	public override bool Serialize(ISerializeContext ctx)
	{
		bool bValid = true;
		
		bValid = base.Serialize(ctx) && bValid;
		
		bValid = ctx.SerializeValue("bAttackerWins", ref bAttackerWins, true) && bValid;
		bValid = ctx.SerializeValue("ticketsWon", ref ticketsWon, true) && bValid;
		return bValid;
	}
	protected bool bAttackerWins;
	protected int ticketsWon;
}
