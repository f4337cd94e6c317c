/*
 * Keeps one music cue per mode and one ambient cue per theme playing, stopping the current cue
 * before starting the new one. MAX serves as "nothing playing", so the first switch only starts a
 * cue, and the cue arrays need an entry for every enum value below MAX. SetTheme and
 * SetAmbientMute are also reached through AudioManager's SendMessage.
 */
using UnityEngine;

public class AudioMusicManager : MonoBehaviour
{
	public enum MusicModes
	{
		BASE,
		ATTACK,
		VICTORY,
		DEFEAT,
		PARTIALVICTORY,
		TUTORIAL,
		STORE,
		BULLSEYE,
		MAX
	}

	[EnumArrayAttr(typeof(MusicModes))]
	public AudioCue[] MusicCues;

	[EnumArrayAttr(typeof(ThemeManager.eThemes))]
	public AudioCue[] AmbientSounds;

	MusicModes currentMode = MusicModes.MAX;
	ThemeManager.eThemes currentTheme = ThemeManager.eThemes.THEME_NONE;

	void Start()
	{
		// The multiple AudioMusicManager objects have unpredictable startup order.
		// So, just start music from the last one to wake
		SwitchMusic(MusicModes.BASE);
		// Sets a default theme only when none has been set yet.
		if (currentTheme == ThemeManager.eThemes.THEME_NONE)
		{
			SetTheme(ThemeManager.eThemes.THEME_GRASSLAND);
		}
	}

	public void SwitchMusic(MusicModes newMode)
	{
		if (newMode != currentMode)
		{
            // MAX means no music is playing, so nothing is stopped.
            if (currentMode < MusicModes.MAX)
                MusicCues[(int)currentMode].Stop();
            if (newMode < MusicModes.MAX)
                MusicCues[(int)newMode].Play();

			currentMode = newMode;
		}
	}

	public void SetTheme(ThemeManager.eThemes newTheme)
	{
		if (currentTheme != newTheme)
		{
            if (currentTheme < ThemeManager.eThemes.MAX)
                AmbientSounds[(int)currentTheme].Stop();
            if (newTheme < ThemeManager.eThemes.MAX)
                AmbientSounds[(int)newTheme].Play();

			currentTheme = newTheme;
		}
	}
	public void SetAmbientMute(bool bMute)
	{
		if (currentTheme < ThemeManager.eThemes.MAX)
		{
			// Muting stops the cue without clearing currentTheme, so unmuting resumes the same
			// ambience.
			if (bMute)
				AmbientSounds[(int)currentTheme].Stop();
			else
				AmbientSounds[(int)currentTheme].Play();
		}
	}
}
