/*
 * Singleton that holds global audio state: per-category playback limits, mute counts, per-bucket
 * volumes saved in PlayerPrefs, and clips loaded from an asset bundle. Cues ask CanPlayCue before
 * playing and report with OnPlayCue, which keeps an ascending list of end times per category;
 * expired times are pruned only when a category reaches its limit. A cue's volume is the product
 * of every bucket whose mask covers its category. Static methods all go through instance, so the
 * first manager's Awake must run before any cue calls in; later copies destroy themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {
	public enum VolumeBuckets{
		MASTER=0,
		EFFECTS,
		MUSIC,
		UI,
		MAX
	}; 
	public enum AudioCueCategories
	{
		NONE = 0,
		UNIT_DEATH,
		PROJECTILE_DEATH,
		MUSIC,
		DOCCHIMP,
		BASENOISE,
		MAX
	}

	static AudioManager instance;

	/// <summary>
	/// Per category, the end times of cues counted as playing, in ascending order; looping cues add
	/// infinity.
	/// </summary>
	Dictionary <AudioCueCategories, List<float>> CueTimes;
	/// <summary>
	/// Indexed by category; a negative limit means unlimited and zero means the category never
	/// plays.
	/// </summary>
	[EnumArrayAttr(typeof(AudioCueCategories))]
	public int[] MaximumCueLimits;

	Dictionary<string, AudioClip> BundleClips;

	readonly string bundlePath = "http://audio.example:8888/audiobundle-ios.unity3d";
	AssetBundle bundle;
	public GameObject DefaultProxyPrefab;

	/// <summary>
	/// Bit n is set for each category n a bucket affects: master covers all, effects all but MUSIC,
	/// music only MUSIC, UI none. A MUSIC cue therefore gets master times music.
	/// </summary>
	readonly int[] VolumeCueTypes = {
		-1, 	// Master level - bitmask int with all bits on (2's complement)
		-1 - (1 << (int)AudioCueCategories.MUSIC), // Effects level
		1 << (int)AudioCueCategories.MUSIC, // Music level
		0 // UI level
		};
	float[] volumes = new float[(int)VolumeBuckets.MAX];

	protected int[] CategoryMuteCounts;
	
	public static AudioClip GetClip(string id)
	{
        AudioClip match = null;
		instance.BundleClips.TryGetValue(id, out match);

        return match;
    }

	void Awake () {	
		if (instance != null)
		{
			Destroy(gameObject);
			gameObject.SetActive(false);
			return;
		}
		// Mute counts start at zero, so every category starts unmuted.
		CategoryMuteCounts = new int[(int)AudioCueCategories.MAX];

		BundleClips = new Dictionary<string, AudioClip>();

		DontDestroyOnLoad(gameObject);

		instance = this;

		LoadVolumes();

		int x=0;
		CueTimes = new Dictionary<AudioCueCategories, List<float>>();
		for (AudioCueCategories c = AudioCueCategories.NONE; c != AudioCueCategories.MAX; ++c)
		{
			// Needs one limit per category; Max turns a negative (unlimited) limit into a zero
			// starting capacity.
			CueTimes[c] = new List<float>(System.Math.Max(0, MaximumCueLimits[x++]));
		}
	}

	public static bool CanPlayCue(AudioCueCategories cat)
	{
		// Any outstanding mute blocks the category regardless of its limit.
		if (instance.CategoryMuteCounts[(int)cat] > 0)
			return false;

		int maxCues = instance.MaximumCueLimits[(int)cat];
		if (maxCues < 0)
		{
			return true;
		}
		List<float> catTimes = instance.CueTimes[cat];
		if (catTimes.Count >= maxCues)
		{
			float now = Time.time;

			// The list is ascending, so finished cues sit at the front: with limit 2, times [3, 5]
			// and now 4, only 3 is removed and the cue may play.
			while (catTimes.Count > 0 && now >= catTimes[0]) {
				catTimes.RemoveAt(0);
			}
			if(catTimes.Count >= maxCues)
				return false;
		}
		return true;
	}
	
	public static float GetCueVolume(AudioCue cue)
	{
		float retval = 1.0f;
		
		// A category's value is its bit position, so MUSIC (3) tests mask 8.
		int catBitMask = (1 << (int)cue.Category);
		for (int i = 0; i < (int)VolumeBuckets.MAX; i++)
		{
			if ((instance.VolumeCueTypes[i] & catBitMask) != 0)
				retval *= instance.volumes[i];
		}
		
		return retval;
	}

	public static void OnPlayCue(AudioCue cue, float duration)
	{
		AudioCueCategories cat = cue.Category;

		if (instance.MaximumCueLimits[(int)cat] == 0)
			return;

		List<float> catTimes = instance.CueTimes[cat];

		float endTime =  Time.time + duration;
		int newEntry = (catTimes.Count - 1);
		while (newEntry >= 0 && catTimes[newEntry] >= endTime) --newEntry; ;
		catTimes.Insert(newEntry + 1, endTime);
	}

	public static void RemoveLoopingCue(AudioCue cue)
	{
		AudioCueCategories cat = cue.Category;

		List<float> catTimes = instance.CueTimes[cat];
		// Infinite end times sort to the end and are all equal, so removing the last one frees a
		// slot whichever looping cue added it; with none there, nothing is removed.
		if (catTimes.Count > 0 && float.IsInfinity(catTimes[catTimes.Count-1]))
			catTimes.RemoveAt(catTimes.Count - 1);
	}
	
	public static GameObject CreateProxy(Vector3 pos)
	{
		GameObject newAudioProxy = (GameObject)GameObject.Instantiate(instance.DefaultProxyPrefab, pos, Quaternion.identity);
		return newAudioProxy;
	}

    private IEnumerator LoadBundle()
    {
		print("Loading Audio Bundle");
		
		// With the post-decrement this allows four download attempts, each failure followed by a 2
		// s wait.
		int failCount = 3;
        WWW download;
        do
        {
            download = WWW.LoadFromCacheOrDownload(bundlePath, 0);
            yield return download;
            if (download.error != null)
            {
                Debug.LogError("LoadBundle: " + download.error);
                yield return new WaitForSeconds(2.0f);
            }
            else
                break;
        }
        while (failCount-- > 0);
		print("Audio bundle load loop complete");

        AssetBundle assetBundle = download.assetBundle;

        if (assetBundle == null)
        {
            Debug.LogError("LoadBundle: null AssetBundle");
            yield break;
        }
		print ("AssetBundle not null");
        bundle = assetBundle;
		
        List<Object> objects = new List<Object>();
        GameObject manifestGO = bundle.mainAsset as GameObject;
        // Waits for the manifest component to fill objects; only AudioClips are kept, keyed by the
        // name GetClip looks up, so names must be unique for Add.
        yield return StartCoroutine(manifestGO.GetComponent<BundleManifest>().LoadAll(bundle, objects));

        foreach (Object obj in objects)
        {
            if (obj as AudioClip != null)
				BundleClips.Add(obj.name, obj as AudioClip);
		}
		print("LoadBundle Preloaded");
    }

	public static void SetVolume(VolumeBuckets bucket, float stepValue)
	{
		instance.SetVolumeInternal(bucket, stepValue);
	}
	
	void SetVolumeInternal(VolumeBuckets bucket, float stepValue)
	{
		volumes[(int)bucket] = stepValue;
		// BroadcastMessage reaches only this object and its children; other cues use the new
		// volume the next time they play.
		BroadcastMessage("VolumesChanged");
	}

	public static float GetVolume(VolumeBuckets bucket)
	{
		if (instance != null)
			return instance.volumes[(int)bucket];

		return 1.0f;
	}

	public static void LoadVolumes()
	{
		for (VolumeBuckets bucket = VolumeBuckets.MASTER; bucket != VolumeBuckets.MAX; ++bucket)
		{
			// Keys are "volume_" plus the bucket name; an unsaved bucket defaults to 1.0.
			instance.volumes[(int)bucket] = PlayerPrefs.GetFloat("volume_" + bucket.ToString(), 1.0f);
		}
	}
	
	public static void SaveVolumes()
	{
		for (VolumeBuckets bucket = VolumeBuckets.MASTER; bucket != VolumeBuckets.MAX; ++bucket)
		{
			PlayerPrefs.SetFloat("volume_" + bucket.ToString(),GetVolume(bucket));
		}
		PlayerPrefs.Save();
	}

	public static void MuteCategory(AudioCueCategories cat, bool bMute)
	{
		// Mutes are counted, so each mute needs a matching unmute before the category can play
		// again.
		instance.CategoryMuteCounts[(int)cat] += bMute ? 1 : -1;
	}
	
	public static void OnSetTheme(ThemeManager.eThemes newTheme)
	{
		// SendMessage calls SetTheme on components of the manager's own object.
		instance.SendMessage ("SetTheme", newTheme);
	}

	public static void OnSetAmbientMute(bool bMute)
	{
		instance.SendMessage ("SetAmbientMute", bMute);
	}
}
