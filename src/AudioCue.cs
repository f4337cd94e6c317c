/*
 * Plays one randomly chosen clip through an AudioSource at a randomized pitch, gated by
 * AudioManager's per-category limits and mutes. Awake finds the source, and Start (or SetSource
 * for proxies) records the base volume and sets the started flag that CanPlay requires. Play then
 * picks a clip, scales the volume by the manager's bucket volumes and registers the clip's playing
 * time with the manager. Clips named in AudioClipsBundled move into Clips only once AudioManager
 * has loaded them, so a cue may find no clip until then.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class AudioCue : MonoBehaviour, IBundleReferrer
{
	public AudioSource Source;
	public float BasePitch = 1.0f, MinPitchModifier = 1.0f, MaxPitchModifier = 1.0f;

	public List<AudioClip> Clips;

    [System.Serializable]
    public class AudioClipBundleData
    {
        public string name;
        public string path;
        public AudioClipBundleData(string inName, string inPath) { name = inName;  path = inPath; }
    }
    public List<AudioClipBundleData> AudioClipsBundled;

	public bool PlayOnlyOnce;
	protected bool bHasPlayed;
	public AudioManager.AudioCueCategories Category = AudioManager.AudioCueCategories.NONE;

	protected bool bDoNotRegisterCue;
	protected float defaultVolume;
	public bool CopyClipRefsToBundle;
	public bool CopyBundleToClipRefs;

	/// <summary>
	/// Zero or more replaces the source's own volume as the base volume in Start and SetSource; any
	/// negative value keeps the source's volume.
	/// </summary>
	public float volumeOverride = -1.0f;

	protected void Awake()
	{
		bHasPlayed = false;
		if (Source == null){
			Source = GetComponent<AudioSource>();
		}
	}

	public bool PlayOnStart;
	bool bStarted = false;
	protected void Start()
	{
		bStarted = true;
		if (Source != null)
		{
			if(volumeOverride >= 0f) 
				defaultVolume = volumeOverride;
			else
				defaultVolume = Source.volume;
		}

		if(PlayOnStart)
			Play();
	}

	// For cue proxying:
	public void SetSource(AudioSource src)
	{
		// Setting the flag here lets CanPlay pass without waiting for this object's Start.
		bStarted = true;
		Source = src;
		if (Source != null)
		{
			if(volumeOverride >= 0f) 
				defaultVolume = volumeOverride;
			else
				defaultVolume = Source.volume;
		}
	}

	protected bool CanPlay()
	{
		// All four must hold: not yet played when PlayOnlyOnce is set, a source exists, the
		// manager allows the category, and Start or SetSource has run.
		return (!bHasPlayed || !PlayOnlyOnce) && Source != null && AudioManager.CanPlayCue(Category) && bStarted;
	}

	protected AudioClip GetRandomClip()
	{
        // Still using bundled objects?
		if (AudioClipsBundled.Count > 0)
		{
            // Walks backwards so RemoveAt(i) does not shift entries still to be visited; each clip
            // the manager has loaded moves into Clips, and the rest wait for a later call.
            for (int i = AudioClipsBundled.Count - 1; i >= 0; --i)
            {
                AudioClipBundleData bundleData = AudioClipsBundled[i];
                AudioClip bundledClip = AudioManager.GetClip(bundleData.name);
                if (bundledClip != null)
                {
                    Clips.Add(bundledClip);
                    AudioClipsBundled.RemoveAt(i);
                }
            }
		}
		if (Clips.Count != 0)
		{
			// Random.value can reach 1.0, so with 3 clips 0.5 gives index 1 but 1.0 gives 3, which
			// the clamp below turns into 2.
			int whichClip = (int)(Random.value*(float)Clips.Count);

			// Shouldn't need this, but just to be safe, use the last clip in case it rounds up
			if (whichClip >= Clips.Count)
				whichClip = Clips.Count - 1;

			return Clips[whichClip];
		}
		return null;
    }

    public virtual bool Play()
    {
		if (CanPlay())
		{
			// Set before the clip check, so a PlayOnlyOnce cue that finds no clip still counts as
			// played.
			bHasPlayed = true;
			Source.pitch = BasePitch * Random.Range(MinPitchModifier, MaxPitchModifier);

			AudioClip clipToPlay = GetRandomClip();
			if (clipToPlay == null)
			{
				return false;
			}

			// A higher pitch plays faster: a 2 s clip at pitch 1.25 lasts 1.6 s, and that is how
			// long the manager holds the category slot.
			float duration = clipToPlay.length / Source.pitch;
			Source.volume = defaultVolume * AudioManager.GetCueVolume(this);

			if (!bDoNotRegisterCue)
				AudioManager.OnPlayCue(this, duration);

			Source.PlayOneShot(clipToPlay);

			return true;
		}

		return false;
	}

    /// <summary>
    /// Matches by name only against clips still waiting in AudioClipsBundled; clips already moved
    /// into Clips are not counted.
    /// </summary>
    public bool HasReferenceTo(Object bundledObject)
    {
        if (AudioClipsBundled.Exists(c => c.name == bundledObject.name))
            return true;
        return false;
    }

    public virtual void Stop() { }
};
