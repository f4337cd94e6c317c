/*
 * Plays a chosen clip as the source's main clip after a short delay, fading it in, and fades it
 * out on Stop. It registers with AudioManager for an infinite duration, so it holds its category
 * slot until Stop calls RemoveLoopingCue. When no clip is loaded yet, a coroutine polls each frame
 * and calls Play again once one is. VolumesChanged, sent by the manager's broadcast, snaps a
 * playing loop to the new level.
 */
using UnityEngine;
using System.Collections;

public class AudioCueLooping : AudioCue
{
	bool bIsPlaying;

	public float LoopPlayDelay = .2f;

	public float LoopBasePitchModifier = 1.0f,
		LoopMinPitchModifier = 1.0f,
		LoopMaxPitchModifier = 1.0f;

	/// <summary>
	/// Each frame the volume moves deltaTime times this value of the remaining distance; 3 at 60
	/// fps moves 5% per frame.
	/// </summary>
	public float LoopFadeEaseMult = 3.0f;

	void Awake()
	{
		base.Awake ();
	}

	void Start(){
		base.Start();
	}

	public override bool Play()
	{
		if (bIsPlaying)
			return false;

		AudioClip clip = GetRandomClip();
		// This pitch lasts only until a clip is actually started, where BasePitch and the base
		// modifiers replace it.
		Source.pitch = LoopBasePitchModifier * Random.Range(LoopMinPitchModifier, LoopMaxPitchModifier);

		if (CanPlay())
		{
			if (clip != null)
			{
				// Cancels any pending fade-out or WaitForLoad so it cannot fight the new fade-in.
				StopAllCoroutines();

				// Starts silent so FadeLoopIn ramps up from zero.
				Source.volume = 0.0f;

				bIsPlaying = true;

				Source.clip = clip;
				Source.pitch = BasePitch * Random.Range(MinPitchModifier, MaxPitchModifier);
				Source.PlayDelayed(LoopPlayDelay);
				StartCoroutine("FadeLoopIn");

				if (!bDoNotRegisterCue)
					AudioManager.OnPlayCue(this, float.PositiveInfinity);

				return true;
			}
			else
			{
				StartCoroutine("WaitForLoad");
			}
		}

		return false;
	}

	IEnumerator WaitForLoad()
	{
		while (GetRandomClip() == null)
		{
			yield return 0;
		}
		Play();
	}

	public override void Stop()
	{
		if (bIsPlaying)
		{
			StopAllCoroutines();
			bIsPlaying = false;

			AudioManager.RemoveLoopingCue(this);

			StartCoroutine("FadeLoopOut");
		}
		else
		{
			StopCoroutine("WaitForLoad");
		}
	}

	IEnumerator FadeLoopOut()
	{
		AudioClip clip = Source.clip;
		// Lerp only approaches zero, so fading ends at 0.1; it also ends if another clip was
		// assigned meanwhile, leaving that clip playing.
		while (Source.volume > 0.1f && Source.clip == clip)
		{
			Source.volume = Mathf.Lerp(Source.volume, 0.0f, Time.deltaTime*LoopFadeEaseMult);
			yield return 0;
		}
		if (Source.clip == clip)
			Source.Stop();
	}
	IEnumerator FadeLoopIn()
	{

		float targetVolume = defaultVolume * AudioManager.GetCueVolume(this);
		float lastVolume = -1.0f;
		// The lastVolume check ends the loop when the volume stops changing, such as when
		// deltaTime is zero.
		while (Source.volume < targetVolume && Source.volume != lastVolume)
		{
			lastVolume = Source.volume;
			Source.volume = Mathf.Lerp(Source.volume, targetVolume, Time.deltaTime*LoopFadeEaseMult);
			yield return 0;
		}
		if (Source.volume < targetVolume)
			Source.volume = targetVolume;
	}

	void VolumesChanged()
	{
		if (bIsPlaying)
		{
			// Stops a running fade-in so it does not keep easing toward the old target.
			StopCoroutine("FadeLoopIn");
			Source.volume = defaultVolume * AudioManager.GetCueVolume(this);
		}
	}
}
