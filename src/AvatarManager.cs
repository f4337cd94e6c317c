/*
 * Keeps the catalog of avatar portraits and quotes, which of them the player has unlocked, and
 * which portrait and quote are currently chosen. Awake builds the catalog from the card library
 * and from each NPC base, adding one priced portrait and three priced quotes per base. Setting
 * either current value copies it to ArmyManager, refreshes the AvatarWidget and autosaves. In
 * NORMAL game mode, LoadComplete copies and refreshes the stored values without saving.
 * TryUnlockAvatar is a coroutine that takes the player through paying for an avatar, or through
 * buying credits and trying again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarManager : MonoBehaviour, ISerializable
{
	[System.Serializable]
	public class AvatarSpecBase
	{
		public string name;
		public ModifyCurrencyParam cost;
	}

	[System.Serializable]
	public class AvatarSpecImage : AvatarSpecBase
	{
		public string spriteOverride;
		public Texture2D textureOverride;
	}

	[System.Serializable]
	public class AvatarSpecQuote : AvatarSpecBase
	{
		public string locKey;
	}

	public string defaultAvatarImage;

	/// <summary>
	/// Created empty in Awake, then filled by TryUnlockAvatar; Serialize can replace it with the
	/// saved list.
	/// </summary>
	private IList<string> UnlockedAvatars;

	private string internalCurrentAvatarImage;
	public string CurrentAvatarImage
	{
		get
		{
			return internalCurrentAvatarImage;
		}
		// The field must be set before OnAvatarChange, because the widget update reads it back
		// through CurrentAvatarImageSpec; the autosave comes last so the new value is what gets
		// saved.
		set
		{
			internalCurrentAvatarImage = value;
			GetComponent<ArmyManager>().ArmyAvatar = value;
			OnAvatarChange();
			GetComponent<PlayerManager>().AutoSave();
		}
	}

	private string internalCurrentAvatarQuote;
	public string CurrentAvatarQuote
	{
		get
		{
			return internalCurrentAvatarQuote;
		}
		set
		{
			internalCurrentAvatarQuote = value;
			GetComponent<ArmyManager>().ArmyAvatarQuote = value;
			OnAvatarChange();
			GetComponent<PlayerManager>().AutoSave();
		}
	}

	public AvatarSpecImage CurrentAvatarImageSpec
	{
		get
		{
			return GetImageSpec(CurrentAvatarImage);
		}
	}

	public AvatarSpecQuote CurrentAvatarQuoteSpec
	{
		get
		{
			return GetQuoteSpec(CurrentAvatarQuote);
		}
	}

	public List<AvatarSpecImage> AvatarImages;
	public List<AvatarSpecQuote> AvatarQuotes;

	public int DefaultQuoteUnlockCost;
	public int DefaultPortraitUnlockCost;

	/// <summary>
	/// Exact, case-sensitive match on the spec name.
	/// </summary>
	public bool IsUnlocked(string inStr)
	{
		return UnlockedAvatars.Contains(inStr);
	}

	void Awake()
	{
		UnlockedAvatars = new List<string>();
		// Card portraits get no cost, so TryUnlockAvatar takes no action for them.
		foreach (CardInfo card in PanelCardCatalog.cardLibrary)
		{
			AvatarSpecImage image = new AvatarSpecImage();
			image.name = card.name;
			image.spriteOverride = card.CardImageName;
			// Entries are appended, so any set in the inspector come first, and Find returns the
			// first entry with a matching name.
			AvatarImages.Add(image);
		}
		NPCBaseManager baseManager = GetComponent<NPCBaseManager>();
		foreach (NPCBaseManager.BaseData DATA in baseManager.Bases)
		{
			AvatarSpecImage image = new AvatarSpecImage();
			image.name = DATA.AvatarImageString;
			image.textureOverride = DATA.Portrait;
			// The purpose string uses the base name, so a base named "Alpha" gives
			// "AvatarPortraitAlpha", while the spec itself is named by AvatarImageString.
			image.cost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, DefaultPortraitUnlockCost, "AvatarPortrait" + DATA.BaseName);
			AvatarImages.Add(image);
			AvatarSpecQuote quote = new AvatarSpecQuote();
			// A base's three quotes all share the name "<BaseName>_quote" and differ only in
			// locKey. For base "Alpha" the keys are "Alpha_Desc", "Alpha_PlayerVictory" and
			// "Alpha_PlayerDefeat", and any lookup by name returns the "_Desc" one.
			quote.name = DATA.BaseName + "_quote";
			quote.locKey = DATA.BaseName + "_Desc";
			quote.cost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, DefaultQuoteUnlockCost, "AvatarQuote" + quote.locKey);
			AvatarQuotes.Add(quote);
			quote = new AvatarSpecQuote();
			quote.name = DATA.BaseName + "_quote";
			quote.locKey = DATA.BaseName + "_PlayerVictory";
			quote.cost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, DefaultQuoteUnlockCost, "AvatarQuote" + quote.locKey);
			AvatarQuotes.Add(quote);
			quote = new AvatarSpecQuote();
			quote.name = DATA.BaseName + "_quote";
			quote.locKey = DATA.BaseName + "_PlayerDefeat";
			quote.cost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, DefaultQuoteUnlockCost, "AvatarQuote" + quote.locKey);
			AvatarQuotes.Add(quote);
		}
	}

	/// <summary>
	/// Images are searched before quotes, so a name found in both resolves to the image; returns
	/// null if neither list has it.
	/// </summary>
	AvatarSpecBase GetSpec(string avatarStr)
	{
		AvatarSpecBase spec = AvatarImages.Find(s => s.name == avatarStr);
		if (spec == null)
		{
			spec = AvatarQuotes.Find(s => s.name == avatarStr);
		}
		return spec;
	}

	/// <summary>
	/// An unknown or null name falls back to the defaultAvatarImage entry, and the result is still
	/// null if that name is missing as well.
	/// </summary>
	public AvatarSpecImage GetImageSpec(string avatarStr)
	{
		AvatarSpecImage spec = AvatarImages.Find(s => s.name == avatarStr);
		if (spec == null)
		{
			spec = AvatarImages.Find(s => s.name == defaultAvatarImage);
		}
		return spec;
	}

	/// <summary>
	/// Has no fallback: returns null when the name is unknown or the quote is unset.
	/// </summary>
	public AvatarSpecQuote GetQuoteSpec(string avatarStr)
	{
		return AvatarQuotes.Find(s => s.name == avatarStr);
	}

	/// <summary>
	/// Must be run with StartCoroutine. It exits at once if the avatar is already unlocked or
	/// unknown. If the player can pay, a confirm dialog leads to the purchase. If not, an "get
	/// more" dialog can open the buy-credits panel, and the check runs again once that panel
	/// closes.
	/// </summary>
	public IEnumerator TryUnlockAvatar(string avatarStr)
	{
		bool repeat;
		do
		{
			repeat = false;
			if (!IsUnlocked(avatarStr))
			{
				AvatarSpecBase spec = GetSpec(avatarStr);
				if (spec != null)
				{
					// The currency component is chosen by the integer value of the cost's currency
					// type, and it is fetched only when a cost exists.
					GameCurrencyComponent currencyComp = spec.cost != null ? GetComponent<PlayerManager>().CurrencyComponents[(int)spec.cost.CurrencyType] : null;
					// A cost of zero or less matches neither branch, so nothing happens and the
					// avatar stays locked.
					if (spec.cost != null && spec.cost.DeltaAmount > 0 && currencyComp.CanSpend(spec.cost))
					{
						PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
						Dictionary<string, string> replaceStrings = new Dictionary<string, string>();
						replaceStrings.Add("%cost", spec.cost.BasicString());
						yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("AvatarUnlock", response, replaceStrings, false));
						if (response.bAcceptClicked)
						{
							// Funds and unlock state are checked again because the dialog took
							// frames, during which either could have changed.
							if (currencyComp.CanSpend(spec.cost) && !UnlockedAvatars.Contains(avatarStr))
							{
								SendMessage("SpendCurrency", spec.cost);
								UnlockedAvatars.Add(avatarStr);
								GetComponent<PlayerManager>().AutoSave();
								// The reported event is "Purchase.Game." followed by the spec
								// name, the currency's two-character code and the amount,
								// separated by dots.
								UberNet.PutEventExternal("Purchase.Game." + spec.name + "." + GameCurrencyComponent.GetTwoCharCode(spec.cost.CurrencyType) + "." + spec.cost.DeltaAmount, string.Empty);
							}
							else
							{
								// Reached when funds no longer suffice or the avatar was unlocked
								// meanwhile; it does not loop again.
								GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("Avatar");
							}
						}
					}
					else if (spec.cost != null && spec.cost.DeltaAmount > 0)
					{
						PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
						string title;
						string body;
						string accept;
						string decline;
						PanelConfirmDialog.GetLocalizedStrings("AvatarUnlock", out title, out body, out accept, out decline);
						// Only the accept label is replaced; the title, body and decline text come
						// from the "AvatarUnlock" strings.
						accept = Localization.instance.Get("TaskExceptionGetMore");
						body = body.Replace("%cost", spec.cost.BasicString());
						yield return StartCoroutine(PanelConfirmDialog.Open(title, body, accept, decline, response));
						if (response.bAcceptClicked)
						{
							GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("Avatar");
							// Set before the wait so that, once the purchase panel closes, the
							// whole check repeats with the new balance.
							repeat = true;
							// Polls once per frame until the panel is hidden.
							while (GetComponent<UIPanelReferences>().PanelBuyCredits.activeInHierarchy)
							{
								yield return 0;
							}
						}
					}
				}
			}
		} while (repeat);
	}

	void LoadComplete()
	{
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			// Uses the fields instead of the setters, so loading triggers no autosave.
			GetComponent<ArmyManager>().ArmyAvatar = internalCurrentAvatarImage;
			GetComponent<ArmyManager>().ArmyAvatarQuote = internalCurrentAvatarQuote;
			OnAvatarChange();
		}
	}

	/// <summary>
	/// The image spec falls back to the default, but the quote spec may be null.
	/// </summary>
	void OnAvatarChange()
	{
		GetComponent<UIPanelReferences>()						//convoluted call to the Image.
			.ExpUI.GetComponent<AvatarWidget>().SetAvatarImage(CurrentAvatarImageSpec);

		GetComponent<UIPanelReferences>()						//quote.
			.ExpUI.GetComponent<AvatarWidget>().SetAvatarQuote(CurrentAvatarQuoteSpec);
	}

	/// <summary>
	/// Works like GetSpec, except that an unknown name yields a zero-credit cost instead of null; a
	/// known card portrait still returns its null cost.
	/// </summary>
	public ModifyCurrencyParam GetUnlockCost(string avatarSpecStr)
	{
		AvatarSpecBase spec = AvatarImages.Find(i => i.name == avatarSpecStr);
		if (spec == null)
		{
			spec = AvatarQuotes.Find(i => i.name == avatarSpecStr);
		}
		if (spec == null)
		{
			return new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 0, "AvatarUnlock");
		}
		return spec.cost;
	}

	// ISerializable implementation
	public bool Serialize(ISerializeContext ctx)
	{
		bool ok = true;

		// Each call assigns ok again, so the returned value is the result of the last call.
		ok = ctx.SerializeList("UnlockedAvatars", ref UnlockedAvatars, false);
		ok = ctx.SerializeValue("CurrentAvatar", ref internalCurrentAvatarImage, false);
		ok = ctx.SerializeValue("CurrentAvatarQuote", ref internalCurrentAvatarQuote, false);

		return ok;
	}
	/**
	* This suggests whether it is an error if this object does not contain serialized data.
	* */
	public bool SerializedDataMissingIsError
	{
		get
		{
			return false;
		}
	}

	/**
	 * Determines whether this data can be serialized out. This may not always be the case, for dynamically generated data,
	 * we may not need to save it - this flag allows it to be skipped.
	 * */
	public bool CanSerializeOut
	{
		get
		{
			// Nothing is written until something has been unlocked or chosen.
			return (UnlockedAvatars != null && UnlockedAvatars.Count > 0) || internalCurrentAvatarImage != null || internalCurrentAvatarQuote != null;
		}
	}
	/**
	 * This name should be unique for the level that the object will be serialized from.
	 * if there is no name, then it is not possible to serialize a root object directly from a level
	 * though it could be serialized at non-root level
	 */
	public string SerializedName
	{
		get
		{
			return "AvatarManager";
		}
	}
}
