/*
 * Uses a card to switch the game's visual theme after the player confirms in a dialog. Any hit
 * counts as a target, and the dialog text depends on whether the theme is already owned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardChangeTheme : CardBaseUsage
{
    public ThemeManager.eThemes Theme;
    public string ThemeName;
    private ThemeManager themeMan;
	
    private string DisplayName {
        get {
            return Localization.instance.Get("Theme" + ThemeName);
        }
    }

    void Start()
    {
        themeMan = GameObject.Find("ThemeManager").GetComponent<ThemeManager>();
    }
   
    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        return true; //always usable
    }

    protected override void UseCard(GameObject obj)
    {
        StartCoroutine(TryPlayThemeCard(obj));
    }

    private IEnumerator TryPlayThemeCard(GameObject obj)
    {
        PanelConfirmDialog.DialogResponse resp = new PanelConfirmDialog.DialogResponse();

        string title, body, accept, decline;
        if (themeMan.OwnsTheme(Theme)) {
            PanelConfirmDialog.GetLocalizedStrings("SetCurrentTheme", out title, out body, out accept, out decline);
        } else {
            PanelConfirmDialog.GetLocalizedStrings("SetNewTheme", out title, out body, out accept, out decline);
        }
        
        // %s in the body is replaced by the theme's localized name.
        yield return StartCoroutine(PanelConfirmDialog.Open(title, body.Replace("%s", DisplayName), accept,
            decline, resp));

        // The base claim is only taken once the dialog closes. FailCardUsage then releases it on
        // decline, or CompleteCardUsage releases it after the theme is owned and set.
        base.UseCard(obj);

        if (!resp.bAcceptClicked) {
            FailCardUsage(obj);
            yield break;
        }

        themeMan.SetThemeOwned(Theme);
        themeMan.SetTheme(Theme);
        CompleteCardUsage(obj);
    }    
}
