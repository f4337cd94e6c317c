/*
 * Runs the versus transition shown before and after battles, on the single panel reached through
 * UIPanelReferences. Static setters fill the player and enemy sides with names, quotes, clan names
 * and either a sprite or a texture avatar. They also choose whether the attacking, returning,
 * victory or defeat banner is shown. The PlayIntro and PlayOuttro coroutines share three flags
 * with the TweenFinished callback: bShowing while the intro plays, bShown once it completed, and
 * bTweenFinished for the current tween run. The outro also waits until minSeconds have passed
 * since the intro finished before reversing the tweens and hiding the panel.
 */
using UnityEngine;
using System.Collections;

public class PanelBattleIntro : MonoBehaviour {
	public UITexture playerTexture, enemyTexture;
	public UISprite playerSprite, enemySprite;
	public UILabel playerName, playerClanName, enemyName, enemyClanName;
	public UILabel playerQuote, enemyQuote;
	public GameObject attackingObject, returningObject, victoryObject, defeatObject;
	public GameObject returnHomeObject;

	public string defaultSprite;
	public float minSeconds;

	[AudioCueRefAttr]
	public AudioCue TransitionIn;
	[AudioCueRefAttr]
	public AudioCue TransitionOut;

	public UISprite VSSprite;

	bool bTweenFinished = false;
	bool bShowing = false;
	bool bShown = false;
	/// <summary>
	/// Set when the intro completes. It stays MinValue if the intro was cut short, which lets the
	/// outro's minimum-time wait end at once.
	/// </summary>
	System.DateTime introFinishTime = System.DateTime.MinValue;
	// True when the player side was filled with an attacker's data by SetTargetStrings.
	bool bAttackerSet = false;

	/// <summary>
	/// The four banner setters each activate one fixed combination of the attacking, returning,
	/// victory and defeat objects.
	/// </summary>
	public static void SetAttacking() {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.attackingObject.SetActive(true);
		panelSelf.returningObject.SetActive(false);
		panelSelf.victoryObject.SetActive(false);
		panelSelf.defeatObject.SetActive(false);
	}

	public static void SetObserving(bool bReturning) {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.attackingObject.SetActive(false);
		panelSelf.returningObject.SetActive(bReturning);
		panelSelf.victoryObject.SetActive(false);
		panelSelf.defeatObject.SetActive(false);
	}

	public static void SetAttackerWins() {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.attackingObject.SetActive(false);
		panelSelf.returningObject.SetActive(true);
		panelSelf.victoryObject.SetActive(true);
		panelSelf.defeatObject.SetActive(false);
	}

	public static void SetDefenderWins() {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.attackingObject.SetActive(false);
		panelSelf.returningObject.SetActive(true);
		panelSelf.victoryObject.SetActive(false);
		panelSelf.defeatObject.SetActive(true);
	}

	public static void SetTargetStrings(string targetName, string targetQuote, string targetClanName = "",
        string attackerName = null, string attackerAvatarImage = null, string attackerAvatarQuote = null)
    {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
        AvatarManager avatarMgr = GameObject.Find("Player").GetComponent<AvatarManager>();
        panelSelf.enemyName.text = ProfanityFilter.FilterText(targetName);
		panelSelf.enemyQuote.text = targetQuote;
        panelSelf.enemyClanName.text = ProfanityFilter.FilterText(targetClanName);
        // Recording this stops PlayIntro from overwriting the player side with the local player's
        // avatar and name. PlayOuttro clears it when the panel closes.
        panelSelf.bAttackerSet = attackerName != null;

        if (attackerName != null)
        {
            panelSelf.playerName.text = ProfanityFilter.FilterText(attackerName);
            SetPlayerAvatarImage(avatarMgr.GetImageSpec(attackerAvatarImage));
            SetPlayerAvatarQuote(avatarMgr.GetQuoteSpec(attackerAvatarQuote));
        }
	}

	public static void SetTargetTexture(Texture2D texture) {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.enemyTexture.mainTexture = texture;
		panelSelf.enemyTexture.gameObject.SetActive(true);
		panelSelf.enemySprite.gameObject.SetActive(false);
	}

	public static void SetTargetSprite(string spriteName) {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.enemySprite.spriteName = spriteName;
		panelSelf.enemyTexture.gameObject.SetActive(false);
		panelSelf.enemySprite.gameObject.SetActive(true);
	}

	public static void SetPlayerTexture(Texture2D texture) {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.playerTexture.mainTexture = texture;
		panelSelf.playerTexture.gameObject.SetActive(true);
		panelSelf.playerSprite.gameObject.SetActive(false);
	}

	public static void SetPlayerSprite(string spriteName) {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
		panelSelf.playerSprite.spriteName = spriteName;
		panelSelf.playerTexture.gameObject.SetActive(false);
		panelSelf.playerSprite.gameObject.SetActive(true);
	}

    public static void SetDefaultPlayerSprite()
    {
        PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
        panelSelf.playerSprite.spriteName = panelSelf.defaultSprite;
        panelSelf.playerTexture.gameObject.SetActive(false);
        panelSelf.playerSprite.gameObject.SetActive(true);
    }

    public static void SetDefaultTargetSprite()
    {
        PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
        panelSelf.enemySprite.spriteName = panelSelf.defaultSprite;
        panelSelf.enemyTexture.gameObject.SetActive(false);
        panelSelf.enemySprite.gameObject.SetActive(true);
    }

    /// <summary>
    /// A null spec falls back to the default sprite, and a non-empty sprite override wins over a
    /// texture. If a spec has neither, the current image is left unchanged.
    /// </summary>
    public static void SetPlayerAvatarImage(AvatarManager.AvatarSpecImage spec) {
        if (spec == null)
        {
            SetDefaultPlayerSprite();
        }
        else if (spec.spriteOverride != null && spec.spriteOverride.Length > 0)
        {
            SetPlayerSprite(spec.spriteOverride);
        }
        else if (spec.textureOverride != null)
        {
            SetPlayerTexture(spec.textureOverride);
        }
    }

    public static void SetPlayerAvatarQuote(AvatarManager.AvatarSpecQuote quote) {
        PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
        if (quote == null)
            panelSelf.playerQuote.text = string.Empty;
        else {
			panelSelf.playerQuote.text = Localization.instance.Get(quote.locKey);
		}
    }

    public static void SetTargetAvatarImage(AvatarManager.AvatarSpecImage spec) {
        if (spec == null)
        {
            SetDefaultTargetSprite();
        }
        else if (spec.spriteOverride != null && spec.spriteOverride.Length > 0)
        {
            SetTargetSprite(spec.spriteOverride);
        }
        else if (spec.textureOverride != null)
        {
            SetTargetTexture(spec.textureOverride);
        }
    }

    /// <summary>
    /// A null quote clears the text; otherwise the quote's localization key is looked up.
    /// </summary>
    public static void SetTargetAvatarQuote(AvatarManager.AvatarSpecQuote quote) {
        PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;
        if (quote == null)
			panelSelf.enemyQuote.text = string.Empty;
        else {
			panelSelf.enemyQuote.text = Localization.instance.Get(quote.locKey);
		}
    }

    public static void SetPlayerCurrentAvatar() {
        AvatarManager avatarMgr = GameObject.Find("Player").GetComponent<AvatarManager>();
        SetPlayerAvatarImage(avatarMgr.CurrentAvatarImageSpec);
        SetPlayerAvatarQuote(avatarMgr.CurrentAvatarQuoteSpec);
    }

    /// <summary>
    /// Unlike calling the setters directly, missing specs are skipped here, so the previous target
    /// image or quote stays instead of being reset to the default.
    /// </summary>
    public static void SetTargetAvatarFromArmyManager() {
        ArmyManager armyMgr = GameObject.Find("Player").GetComponent<ArmyManager>();
        AvatarManager avatarMgr = GameObject.Find("Player").GetComponent<AvatarManager>();
        AvatarManager.AvatarSpecImage imageSpec = avatarMgr.GetImageSpec(armyMgr.ArmyAvatar);
        if (imageSpec != null)
            SetTargetAvatarImage(imageSpec);

        AvatarManager.AvatarSpecQuote quoteSpec = avatarMgr.GetQuoteSpec(armyMgr.ArmyAvatarQuote);
        if (quoteSpec != null)
            SetTargetAvatarQuote(quoteSpec);
    }

	public static void SetFromReplayManager(bool bReturning) {
		PanelBattleIntro panelSelf = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttackTransition;

        AvatarManager avatarMgr = GameObject.Find("Player").GetComponent<AvatarManager>();
        panelSelf.playerName.text = ProfanityFilter.FilterText(ReplayManager.instance.ReplayAttackerName);
        panelSelf.enemyName.text = ProfanityFilter.FilterText(ReplayManager.instance.ReplayDefenderName);
        SetPlayerAvatarImage(avatarMgr.GetImageSpec(ReplayManager.instance.AttackerAvatarImg));
        SetPlayerAvatarQuote(avatarMgr.GetQuoteSpec(ReplayManager.instance.AttackerAvatarQuote));
        SetTargetAvatarImage(avatarMgr.GetImageSpec(ReplayManager.instance.DefenderAvatarImg));
        SetTargetAvatarQuote(avatarMgr.GetQuoteSpec(ReplayManager.instance.DefenderAvatarQuote));
        // Null clan names become empty strings so the labels are always assigned a value.
        panelSelf.playerClanName.text = ReplayManager.instance.AttackerClanName == null ? string.Empty : ReplayManager.instance.AttackerClanName;
        panelSelf.enemyClanName.text = ReplayManager.instance.DefenderClanName == null ? string.Empty : ReplayManager.instance.DefenderClanName;

		// Outbound replays show the attacking banner. Returning replays show victory or defeat
		// according to the recorded winner.
		if (!bReturning) {
			SetAttacking();
		}
		else {
			if (ReplayManager.instance.AttackerWon) {
				SetAttackerWins();
			}
			else {
				SetDefenderWins();
			}
		}
	}

	public IEnumerator PlayIntro(string targetName, string targetQuote, bool bIsReplay, bool bShowVs) {
		// just in case user isn't opening a dialog anyway
		if (!bIsReplay && !bAttackerSet) {
			SetPlayerCurrentAvatar();
		}

		// A null target name keeps whatever enemy name and quote were set earlier, for example by
		// SetTargetStrings.
		if (targetName != null) {
			enemyName.text = ProfanityFilter.FilterText(targetName);
			enemyQuote.text = targetQuote;
		}
		VSSprite.gameObject.SetActive(bShowVs);

		// Only starts when no intro is running and none is on screen; repeated calls still refresh
		// the enemy text and VS sprite above.
		if (!bShowing && !bShown) {
			if (!bIsReplay && !bAttackerSet) {
				playerName.text = UberNet.DisplayName;
				playerQuote.text = string.Empty;
			}
			bShowing = true;
			bTweenFinished = false;
			gameObject.SetActive(true);

			if (!bIsReplay) {
				ClanManager cm = GameObject.Find("Player").GetComponent<ClanManager>();
				// Without a clan, the clan label keeps its previous text.
				if (cm.HasMyClan) {
					playerClanName.text = cm.MyClan.name;
				}
			}

			UITweener[] tweens = GetComponentsInChildren<UITweener>();
			foreach (UITweener tween in tweens) {
				// Sets the forward direction, rewinds, then plays, so each tween runs from its
				// start even if it was stopped mid-way.
				tween.Play(true);
				tween.Reset();
				tween.Play(true);
			}

			yield return 0;
			TransitionIn.Play();

			// Waits for TweenFinished. PlayOuttro clears bShowing, which breaks out early and
			// leaves bShown false.
			while (!bTweenFinished) {
				if (bShowing) {
					yield return 0;
				}
				else {
					break;
				}
			}
			if (bTweenFinished) {
				bShown = true;
				introFinishTime = UberNet.UtcNow;
			}
			else {
				introFinishTime = System.DateTime.MinValue;
			}
		}
	}

	public IEnumerator PlayOuttro() {
		// Runs only if an intro is playing or shown. Clearing bShowing here interrupts a running
		// PlayIntro loop.
		if (bShowing || bShown) {
			bShowing = false;
			bTweenFinished = false;

			do {
				yield return 0;
				// could be paused
				if (introFinishTime > UberNet.UtcNow) {
					introFinishTime = UberNet.UtcNow;
				}
			} while (introFinishTime.AddSeconds(minSeconds) > UberNet.UtcNow);

			// A new PlayIntro started during the wait sets bShowing again. In that case the panel
			// is left open and its flags are not reset.
			if (!bShowing) {
				UITweener[] tweens = GetComponentsInChildren<UITweener>();
				foreach (UITweener tween in tweens) {
					tween.Play(false);
					tween.Reset();
					tween.Play(false);
				}
				TransitionOut.Play();
				// Waits for the reversed tweens to report completion before deactivating the
				// panel.
				while (!bTweenFinished ) {
					yield return 0;
				}
				gameObject.SetActive(false);
				bShown = false;
				bAttackerSet = false;
			}
		}
	}

	/// <summary>
	/// Single shared completion flag: whichever tween reports first ends the wait in PlayIntro or
	/// PlayOuttro.
	/// </summary>
	void TweenFinished(UITweener tween) {
		bTweenFinished = true;
	}
}
