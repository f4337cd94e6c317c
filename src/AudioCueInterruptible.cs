/*
 * Cue whose Play cuts off whatever its source is playing before starting a new one-shot, and whose
 * Stop halts the source.
 */
using UnityEngine;

public class AudioCueInterruptible : AudioCue
{
	void Awake()
	{
		base.Awake ();
	}

	void Start(){
		base.Start();
	}

	public override bool Play()
	{
		if (CanPlay())
			Source.Stop();

		return base.Play();
	}

	public override void Stop()
	{
		Source.Stop();
	}
}
