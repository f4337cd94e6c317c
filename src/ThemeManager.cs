/*
 * Holds the active visual theme and the owned themes, and saves and loads both through Serialize.
 * Setting a theme broadcasts it to the tile managers so tiles reskin, activates only the matching
 * environment container, swaps the base board materials and notifies audio. ChangeTheme adds a
 * fade: it renders the main camera to a 512-wide texture and shows it on the overlay, and Update
 * fades that out over FadeDuration. Theme buttons built for edit mode call the ChangeTheme
 * callbacks, which either switch to an owned theme or queue a purchase. A successful purchase
 * comes back through ResolveTaskException, which sets the theme and marks it owned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThemeManager : MonoBehaviour, ISerializable, ITaskExceptionHandler {

	public GameObject[] TileManagers;
	
	public GameObject BaseBoard;
	/// <summary>
	/// GetTheme and GetCurrentTheme return the first entry with a matching Theme, while SetTheme
	/// toggles the container of every entry.
	/// </summary>
	public List<ThemeEnvironment> Themes = new List<ThemeEnvironment>();

	public ThemeManager.eThemes DefaultTheme;
	private ThemeManager.eThemes currentTheme;
	
	public GameObject ButtonUIRight;
	public UIGrid GridUIRight;
	
	public GameObject ButtonUILeft;
	public UIGrid GridUILeft;

	/// <summary>
	/// Any value other than THEME_NONE that exists in Themes is applied on the next Update and then
	/// reset.
	/// </summary>
	public ThemeManager.eThemes DebugSetTheme = ThemeManager.eThemes.THEME_NONE;

	/// <summary>
	/// Stored as enum names so the list serializes as strings.
	/// </summary>
	private IList<string> OwnedThemes = new List<string>();

	private List<GameObject> themeButtons = new List<GameObject>();

	public enum eThemes
	{
		THEME_GRASSLAND,
		THEME_PLUSHWORLD,
		THEME_BEASTLAND,
		THEME_TECHCITY,
		THEME_SKYSPACE,
		THEME_PIRATELAND,
		THEME_NONE,
		/// <summary>
		/// MAX is an alias of THEME_NONE, not a separate member.
		/// </summary>
		MAX = THEME_NONE,	// themes below MAX have an ambient cue
	}

	[Serializable]
	public class ThemeEnvironment
	{
		public string ThemeName;
		public ThemeManager.eThemes Theme;
		public GameObject ThemeContainer;
		public GameObject ButtonPrefab;
		public Material[] BaseBoardMaterials;
		public CardInfo CardToUnlockTheme;
		public ApproachTileManager.TileSetting[] TileSettings;
	}

	public Texture2D screenTex;
	public TransitionOverlay screenOverlay;
	private float FadeTimeRemaining;
	public float FadeDuration = .5f;
	

	#region ISerializable implementation
	
	public bool Serialize(ISerializeContext ctx)
	{
		bool res = true;

		//save current theme
		string themeName = currentTheme.ToString();
		res &= ctx.SerializeValue("CurrentTheme", ref themeName, true);

		// The ref parameter lets the context replace themeName, and parsing it back applies a
		// loaded value. Enum.Parse throws on a name that is not an eThemes member.
		currentTheme = (ThemeManager.eThemes)Enum.Parse(typeof(ThemeManager.eThemes), themeName);

		//owned list
		res &= ctx.SerializeList("OwnedThemes", ref OwnedThemes, true);

		return res;
	}
	
	public string SerializedName { get { return "Theme"; } }
	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }

	#endregion

	void Start()
	{
		//Create tile option weights
		foreach(ThemeEnvironment environ in Themes)
		{
			foreach(ApproachTileManager.TileSetting setting in environ.TileSettings)
			{
			 	// Total weights are computed here, before any tile makes its weighted pick.
			 	setting.SetTotalWeight();
			}
		}

		// Makes sure the default theme is in the owned list.
		if(!OwnsTheme(DefaultTheme))
			SetThemeOwned(DefaultTheme);
	}

	void Update()
	{
		if(DebugSetTheme != ThemeManager.eThemes.THEME_NONE 
				&&   GetTheme(DebugSetTheme) != null)
		{
			SetTheme(DebugSetTheme);
			DebugSetTheme = ThemeManager.eThemes.THEME_NONE;
		}
		
		//fade overlay to cover up theme change
		if(screenOverlay != null && screenOverlay.enabled)
		{
			if(FadeTimeRemaining > 0)
			{
				// Example: with FadeDuration 0.5 and 0.25 s remaining, the intensity is 0.5. Each
				// step is capped at 0.035 s, so a 0.5 s fade takes at least 15 frames.
				float s = Mathf.Clamp01(FadeTimeRemaining / FadeDuration);
				screenOverlay.intensity = Mathf.Lerp(0, 1, s);
				FadeTimeRemaining -= Math.Min(Time.deltaTime, 0.035f);
			}
			else
			{
				screenOverlay.enabled = false;
			}
		}
	}

	void LoadComplete()
	{
		// Reapplies the loaded theme. If that theme is not in Themes, SetTheme returns early and
		// currentTheme stays THEME_NONE.
		ThemeManager.eThemes currTme = currentTheme;
		currentTheme = eThemes.THEME_NONE;
		SetTheme(currTme);
	}

	public bool OwnsTheme(eThemes thm)
	{
		return OwnedThemes.Contains(thm.ToString());
	}


	public void SetThemeOwned(eThemes thm)
	{
		if(!OwnedThemes.Contains(thm.ToString()))
			OwnedThemes.Add(thm.ToString());
	}

	public void ChangeTheme(eThemes newTheme)
	{
		// The fade runs only for a real change, but SetTheme below still runs for any value.
		if(newTheme != eThemes.THEME_NONE && newTheme != currentTheme)
		{
			UberNet.PutEventExternal("UI.ChangeTheme." + newTheme.ToString(), string.Empty);
			
			Camera cam = Camera.main;
			if(cam != null && screenOverlay != null)
			{
				screenOverlay.enabled = false;
				// Keeps the camera's aspect ratio: a 1920x1080 view gives 512 * 0.5625 = 288 rows.
				int texHeight = (int)(512d * ((double)cam.pixelHeight/(double)cam.pixelWidth));
					
	            RenderTexture renderTexture = RenderTexture.GetTemporary(512, texHeight, 24);
	            cam.targetTexture = renderTexture;
	            cam.Render();
		         
	            cam.targetTexture = null;
	            if(screenTex == null)
	            {
	                screenTex = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);
	            }
		         
	            // ReadPixels reads from RenderTexture.active, so it is swapped in for the read and
	            // restored afterwards.
	            RenderTexture active = RenderTexture.active;
	            RenderTexture.active = renderTexture;
	            screenTex.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
	            screenTex.Apply();
	            RenderTexture.active = active;
		         
		         
				screenOverlay.texture = screenTex;
				screenOverlay.enabled = true;
				screenOverlay.intensity = 1f;
				RenderTexture.ReleaseTemporary(renderTexture);
				renderTexture = null;
				
				FadeTimeRemaining = FadeDuration;
				AudioManager.OnSetTheme(newTheme);
			}		
		}
		
		SetTheme(newTheme);
		
	}

	public void SetTheme(eThemes newTheme)
	{
		if(GetTheme(newTheme) == null)
		{
			Debug.LogWarning("Tried to set theme: " + newTheme + " But that theme doesn't exist in the Theme Manager.");
			//Don't overwrite current theme.
			return;
		}
		
		currentTheme = newTheme;

		foreach(GameObject go in TileManagers)
		{
			go.BroadcastMessage("SetThemeOnTiles", currentTheme, SendMessageOptions.DontRequireReceiver);
		}

		foreach(ThemeEnvironment environ in Themes)
		{
			if(environ.Theme == currentTheme)
			{
				environ.ThemeContainer.SetActive(true);
				
				// An empty material array leaves the board's previous materials in place.
				if(environ.BaseBoardMaterials.Length > 0)
				{
					BaseBoard.renderer.sharedMaterials = environ.BaseBoardMaterials;
				}
			}
			else
			{
				environ.ThemeContainer.SetActive(false);
			}
		}
		AudioManager.OnSetTheme(newTheme);
	}

	public ThemeEnvironment GetCurrentTheme()
	{
		return Themes.Find(s => s.Theme == currentTheme);
	}

	public ThemeEnvironment GetTheme(eThemes tme)
	{
		return Themes.Find(s => s.Theme == tme);
	}


	public void SetButtons(bool on)
	{
		if(on)
		{
			// Buttons alternate sides starting on the left, so the first, third and fifth themes
			// go left.
			bool bFlip = true;
			foreach(ThemeEnvironment environ in Themes)
			{
				if(bFlip)
				{
					GameObject go = NGUITools.AddChild(ButtonUILeft, environ.ButtonPrefab, false);
					go.GetComponent<UIButtonMessage>().target = gameObject;
					themeButtons.Add(go);
				}
				else
				{
					GameObject go = NGUITools.AddChild(ButtonUIRight, environ.ButtonPrefab, false);
					go.GetComponent<UIButtonMessage>().target = gameObject;
					themeButtons.Add(go);
				}
				bFlip = !bFlip;
			}
			GridUIRight.Reposition();
			GridUILeft.Reposition();
		}
		else
		{
			// Turning the buttons off destroys every button created since the last clear.
			foreach(GameObject go in themeButtons)
			{
				NGUITools.Destroy(go);
			}
			themeButtons.Clear();
		}
	}

	private void BuyTheme(eThemes buyTheme)
	{
		// Themes other than the default need an unlock card; without one the purchase stops with
		// an error.
		if(buyTheme != DefaultTheme && GetTheme(buyTheme).CardToUnlockTheme == null)
		{
			Debug.LogError("Trying to buy a theme: " + buyTheme + " but it doesn't have a listed CardToUnlockTheme.");
			return;
		}
		
		UberNet.PutEventExternal("UI.BuyTheme." + buyTheme.ToString(), string.Empty);

		CurrencyToPurchaseCardInfo cpci = new CurrencyToPurchaseCardInfo(this, GetTheme(buyTheme).CardToUnlockTheme);
		// Passing this routes the purchase result back to ResolveTaskException.
		TaskExceptionUI.AddException(cpci);
	}

	public void ResolveTaskException(bool bSuccessful, TaskExceptionInfo taskException)
	{
		//if card flip, unlock and set theme
		if(taskException is CurrencyToPurchaseCardInfo && bSuccessful)
		{
			CurrencyToPurchaseCardInfo cpci = (CurrencyToPurchaseCardInfo)taskException;

			//find theme for this card
			ThemeEnvironment env = Themes.Find(s => s.CardToUnlockTheme == cpci.CardToShow);

			SetTheme(env.Theme);

			SetThemeOwned(env.Theme);
			
		}
	}

	//////////////////////////////////////////////////////////////////////////
	// UI CALLBACKS
	//////////////////////////////////////////////////////////////////////////
	private void ChangeThemeBeastLand()
	{
		// Each callback switches to the theme if it is owned, and otherwise starts a purchase.
		if(OwnsTheme(ThemeManager.eThemes.THEME_BEASTLAND))
			ChangeTheme(ThemeManager.eThemes.THEME_BEASTLAND);
		else
			BuyTheme(ThemeManager.eThemes.THEME_BEASTLAND);
	}
	
	private void ChangeThemePlushWorld()
	{
		if(OwnsTheme(ThemeManager.eThemes.THEME_PLUSHWORLD))
			ChangeTheme(ThemeManager.eThemes.THEME_PLUSHWORLD);
		else
			BuyTheme(ThemeManager.eThemes.THEME_PLUSHWORLD);
	}
	
	private void ChangeThemeGrassland()
	{
		if(OwnsTheme(ThemeManager.eThemes.THEME_GRASSLAND))
			ChangeTheme(ThemeManager.eThemes.THEME_GRASSLAND);
		else
			BuyTheme(ThemeManager.eThemes.THEME_GRASSLAND);
	}
	
	private void ChangeThemeTechCity()
	{
		if(OwnsTheme(ThemeManager.eThemes.THEME_TECHCITY))
			ChangeTheme(ThemeManager.eThemes.THEME_TECHCITY);
		else
			BuyTheme(ThemeManager.eThemes.THEME_TECHCITY);
	}
	
	private void ChangeThemeSkySpace()
	{
		if(OwnsTheme(ThemeManager.eThemes.THEME_SKYSPACE))
			ChangeTheme(ThemeManager.eThemes.THEME_SKYSPACE);
		else
			BuyTheme(ThemeManager.eThemes.THEME_SKYSPACE);
	}

	void ChangeThemePirateLand()
	{
		if(OwnsTheme(ThemeManager.eThemes.THEME_PIRATELAND))
			ChangeTheme(ThemeManager.eThemes.THEME_PIRATELAND);
		else
			BuyTheme(ThemeManager.eThemes.THEME_PIRATELAND);
	}
}
