/*
 * Marks the end of a replay. Creating it during replay playback stops ReplayManager, and firing or
 * serializing it adds nothing beyond the base event.
 */
using UnityEngine;

public class ReplayEventTerminate : ReplayEvent
{
	public ReplayEventTerminate() {
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY) {
			// or else its going to come back up
			ReplayManager.instance.StopPlaying();	
		}
	}

    public override bool Fire() {
        return true;
    }

    public override bool Serialize(ISerializeContext ctx) {
        bool b = true;
        b = base.Serialize(ctx) && b;

        return b;
    }
}
