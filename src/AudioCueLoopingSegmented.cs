/*
 * Plays a looping clip in bursts: after a random wait it starts the loop, lets it run a random
 * whole number of clip lengths, then stops it and schedules the next burst, until Stop cancels
 * both pending invokes.
 */
using UnityEngine;

public class AudioCueLoopingSegmented : AudioCueLooping
{
	public int MinLoops,
		MaxLoops;

	public float MinWaitTime,
		MaxWaitTime;

	public override bool Play()
	{
		if (CanPlay())
		{
			Invoke("StartLoop", Random.Range(MinWaitTime, MaxWaitTime));
			return true;
		}

		return false;
	}

	public override void Stop()
	{
		base.Stop();

		CancelInvoke("StartLoop");
		CancelInvoke("StopLoop");
	}

	void StartLoop()
	{
		if (base.Play())
		{
			// Integer Random.Range excludes its maximum, hence the +1: MinLoops 2 and MaxLoops 4
			// give 2, 3 or 4 clip lengths.
			Invoke("StopLoop", Source.clip.length *  Random.Range(MinLoops, MaxLoops+1));
		}
	}
	void StopLoop()
	{
		base.Stop();
		Play();
	}
}
