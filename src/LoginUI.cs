/*
 * Runs the account panel. It switches between widget groups for login, registration, loading,
 * display name and upsell, checks registration input as it is typed, and starts the static UberNet
 * coroutines for login, registration, display-name updates and third-party sign-ins on
 * UberNet.CoroutineHost. Buttons are disabled while a request is running and are turned back on by
 * the matching success or failure handler. A successful login moves to loading mode and then loads
 * the Base level. Closing tweens the panel away, unhides the Player's experience UI and runs the
 * callback that OpenLogin stored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text.RegularExpressions;

public class LoginUI : MonoBehaviour
{
	public UIInput InputDisplayName;
	public UIButton ButtonDisplayNameSet;
	public GameObject ButtonLogIn;
	public UIButton ButtonQuit;
	public UIInput InputName;
	public UIInput InputPassword;
	public UIInput InputRepeatPassword;
	public UIInput InputEmail;
	public UILabel LblStatus;
	public UILabel LblNameStatus;
	public UIButton ButtonAutoLogIn;
	public GameObject LoginMode; //widgets used while in login mode
	public GameObject RegisterMode; //widgets used while in registration mode
	public GameObject SharedMode; //widgets visible in both modes
	public GameObject LoadingMode; //widgets visible in loading mode
	public GameObject UpsellMode;
	public GameObject FacebookButton;
	public GameObject UberNetButton;
	public GameObject UberNetGroup;
	public GameObject GooglePlayButton;
	public UILabel GooglePlayText;
	public UIButton ButtonRegister;
	public UICheckbox SwitchToLoginButton;
	public UICheckbox SwitchToRegisterButton;

	/// <summary>
	/// Set to true only just before CompleteRegistration is started, and reset to false by the
	/// login-success, login-failure and registration-failure handlers.
	/// </summary>
	protected bool DoNotCallSwitchToOnlineMode { get; set; }
	/// <summary>
	/// Derived from whichever group is active, so it is correct after every mode switch; the
	/// field-change handlers use it to skip registration checks.
	/// </summary>
	public bool IsLoginMode { get { return LoginMode.activeSelf; } }
	
	/// <summary>
	/// Shared between a WaitForFacebook or WaitForTwitter coroutine and the matching auth callback.
	/// The callback sets bCancel to tell the waiting coroutine that auth arrived. The coroutine
	/// sets the field to null when it gives up, which makes any later callback do nothing.
	/// </summary>
	private PanelConfirmDialog.DialogResponse ConfirmResponse;

	/// <summary>
	/// Mirrors the last EnableButtons call, so CheckDisplayNameMatch cannot make the Set button
	/// clickable while a request is running.
	/// </summary>
	private bool bButtonsEnabled = true;

	/// <summary>
	/// Both patterns are built in Start, so ValidateRegistration only works after Start has run.
	/// </summary>
	private Regex userNameRegex;
	private Regex emailRegex;
	private const int MinUsernameLength = 3; 
	private const int MinPasswordLength = 6; 
	/// <summary>
	/// Set in Start; LoadMainLevel keeps rescheduling itself until this is true.
	/// </summary>
	private bool bLevelLoaded;

	/// <summary>
	/// Set by FinishRegistration and SwitchLogin and cleared by OnQuit. It chooses
	/// CompleteRegistration over RegisterUser and is copied into UberNet.LoginForAccountTransfer
	/// when the user logs in.
	/// </summary>
	private bool FinishRegistrationMode;

	public delegate void LoginClosed();
	/// <summary>
	/// Stored by OpenLogin and called by every CloseUI; it may be null.
	/// </summary>
	private LoginClosed dLoginClosed;

	protected void Start()
	{
		bLevelLoaded = true;
		
		//Is there a logged in player? (Just came back from being in server)
		bool bLoggedInPlayer = GameObject.Find("Player") != null;

		// The * also matches an empty name, which is why ValidateRegistration checks the minimum
		// length separately.
		userNameRegex = new Regex("^[a-zA-Z0-9]*$");
		emailRegex = new Regex(@"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",RegexOptions.Compiled | RegexOptions.IgnoreCase);

		ButtonRegister.isEnabled = false;
		// The mode switch only happens when auto-login is unavailable and the button exists;
		// otherwise the groups stay as the scene set them.
		if (!UberNet.CanAutoLogin() && ButtonAutoLogIn != null)
		{
			ButtonAutoLogIn.isEnabled = false;
			if (!bLoggedInPlayer){
				SwitchLogin();
			}
			else{
				//logged in or did not turn off player - switch to registration mode
				FinishRegistration();
			}
		}

		// Called once from Start, so the Google Play event handlers are subscribed once per panel.
		SetGooglePlayButton();
		SetUberNetButton(); //always hide this button if facebook is enabled
	}

	/// <summary>
	/// Outside NORMAL game mode, or in offline mode, this does nothing: the panel stays closed and
	/// loginfnc is neither stored nor called.
	/// </summary>
	public void OpenLogin(LoginClosed loginfnc = null)
	{
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL
		   && !UberNet.OfflineMode)
		{
			UberNet.PutEventExternal("UI.Login.Open");

			gameObject.SetActive(true);
			SetDefaultMode();
			SetDisplayNameInput();
			
			TweenScale tween = GetComponent<TweenScale>();
			tween.method = UITweener.Method.BounceIn;
			tween.duration = 0.5f;
			// Plays forward with a bounce; OnQuit plays the same tween backwards with EaseOut.
			tween.Play(true);
			
			// Needs a live "Player" object. CloseUI sends SetHidden false to bring this UI back.
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
			
			// Replaces any callback stored by an earlier OpenLogin.
			dLoginClosed = loginfnc;
			SetUberNetButton();
		}
	}

	public static string GenerateDefaultDisplayName()
	{
		// Ticks modulo 10^12 gives at most 12 digits. For example, a 10-character prefix plus a
		// space and 12 digits is 23 characters and is kept whole, while a 15-character prefix
		// gives 28 and loses its last 4 digits at the 24-character cut.
		string clientName = Localization.instance.Get("DisplayNameDefault") + " " + (UberNet.UtcNow.Ticks % 1000000000000).ToString();
		if (clientName.Length > 24) clientName = clientName.Substring(0,24);
		return clientName;
	}

	private void SetDisplayNameInput()
	{
		//many states in the UI can cause a forced update of the display name
		// in order to avoid replacing display names entered by the user, check first
		if (UberNet.DisplayName == null || UberNet.DisplayName == string.Empty)
		{
			InputDisplayName.text = GenerateDefaultDisplayName();
		}
		else
		{
			InputDisplayName.text = UberNet.DisplayName;
		}
		// Brings the Set button into line with the text just written.
		CheckDisplayNameMatch();
	}
	private void CheckDisplayNameMatch()
	{
		if(InputDisplayName.text == UberNet.DisplayName)
		{
			ButtonDisplayNameSet.isEnabled = false; //no need to UpdateDisplayName
		}
		else
		{
			// Enabled only when the typed name differs from the stored one and no request is
			// running.
			ButtonDisplayNameSet.isEnabled = bButtonsEnabled;
		}
	}
	private void OnDisplayNameChange(UIInputChangeNotify field)
	{
		CheckDisplayNameMatch();
	}
	private void DisplayNameSet()
	{
		UberNet.PutEventExternal("UI.DisplayNameSet");
		StartCoroutine(DisplayNameSetImpl());
	}
	/// <summary>
	/// allowAutofixup is false on this path, so the server gets the name exactly as typed;
	/// JustPlayImpl passes true.
	/// </summary>
	private IEnumerator DisplayNameSetImpl(bool allowAutofixup = false)
	{
		//did the user have a name before the call?
		bool bHadName = UberNet.HasDisplayName;
		// C# iterators cannot take out parameters, so the error text comes back through this
		// wrapper object.
		UberNet.StringWrapper error = new UberNet.StringWrapper();
		EnableButtons(false);
		//make sure DN is not null/empty
		if (InputDisplayName.text == string.Empty)
		{
			// An empty field is refilled with the stored name or a generated one, so an empty name
			// is never sent.
			SetDisplayNameInput();
		}
		// Started on UberNet.CoroutineHost and yielded here, so this method waits until the update
		// has finished.
		yield return UberNet.CoroutineHost.StartCoroutine(UberNet.UpdateDisplayName(InputDisplayName.text, allowAutofixup, error));
		// Turning buttons back on also runs SetDisplayNameInput, which resets the field to the
		// stored name, or to a new default if none is stored, even after a failure.
		EnableButtons(true);
		if (error.str != null && error.str != string.Empty)
		{
			LblNameStatus.text = error.str;
		}
		else
		{
			if (!bHadName)
			{
				//if the user didn't have a name, then the store will not have loaded
				//send a message to load it now
				GameObject.Find("Player").SendMessage("UpdateMatchmakingStats");
			}

			LblNameStatus.text = string.Empty;

			// Shows the upsell only in the cases SwitchToProperMode checks; otherwise the current
			// mode is kept.
			SwitchToProperMode();
		}
	}
	/// <summary>
	/// A player who already has a name just closes the panel; a player without one gets a name
	/// first.
	/// </summary>
	private void JustPlay(GameObject obj)
	{
		UberNet.PutEventExternal("UI.JustPlay");

		if (!UberNet.HasDisplayName)
		{
			StartCoroutine(JustPlayImpl());
		}
		else
		{
			OnQuit();
		}
	}
	/// <summary>
	/// Same flow as DisplayNameSetImpl, but with auto-fixup allowed, and the panel closes on
	/// success.
	/// </summary>
	private IEnumerator JustPlayImpl()
	{
		UberNet.StringWrapper error = new UberNet.StringWrapper();
		//make sure DN is not null/empty
		if (InputDisplayName.text == string.Empty)
		{
			SetDisplayNameInput();
		}
		EnableButtons(false);
		yield return UberNet.CoroutineHost.StartCoroutine(UberNet.UpdateDisplayName(InputDisplayName.text, true, error));
		EnableButtons(true);
		if (error.str != null && error.str != string.Empty)
		{
			LblNameStatus.text = error.str;
		}
		else
		{
			//the user didn't have a name,
			//send a message to load the store now
			GameObject.Find("Player").SendMessage("UpdateMatchmakingStats");
			// Closes only if the Quit button is active and enabled.
			OnQuit();
		}
	}


	/// <summary>
	/// The upsell needs all four conditions together: no persistent login, Facebook present,
	/// Facebook not logged in, and no Facebook id linked to the account.
	/// </summary>
	private void SwitchToProperMode()
	{
		//no need to ask when
		// the user isn't logged in
		// the user has already connected uber
		// the user has already connected FB
		// the user didn't use FB
		
		if(!UberNet.HasPersistentLogin && UberNet.fb != null && !UberNet.fb.IsLoggedIn && string.IsNullOrEmpty(UberNet.UberNetFacebookId))
		{
			//switch to alternate mode
			SetUpsellMode();
		}
	}
	/// <summary>
	/// With a persistent login but an empty UberName, only UberNetGroup is shown and the mode does
	/// not change.
	/// </summary>
	private void ClickedUberNet()
	{
		UberNet.PutEventExternal("UI.ConnectUberNet");
		UberNetGroup.SetActive(true);
		if (UberNet.HasPersistentLogin)
		{
			//they're already a client
			if (UberNet.UberName != string.Empty)
			{
				//they're already logged in - just switch the screen
				SwitchLogin();
			}
		}
		else
		{
			//go to registration
			//but before we do anything, in case they don't accept, make sure they recognize
			//that they'll lose progress
			FinishRegistration();
		}
	}

	private void LoginButtonPress(GameObject go)
	{
		// A login started after FinishRegistration or SwitchLogin counts as an account transfer.
		UberNet.LoginForAccountTransfer = FinishRegistrationMode;
		EnableButtons(false);
		LblStatus.text = Localization.instance.Get("LoginStatusLoggingIn");

		//prevent copying base when using uberNET login
		if (UberNet.HasPersistentLogin)
		{
			// An existing persistent account means the current base is not copied during this
			// login.
			PlayerManager.DoNotCopyBase = true;
		}
		else
		{
			PlayerManager.DoNotCopyBase = false;
		}

		// The typed credentials are sent without local checks; the result comes back through
		// LanritroNetLoginSucceeded or LanritroNetLoginFailed.
		UberNet.CoroutineHost.StartCoroutine(UberNet.Login(InputName.text, InputPassword.text, this));
	}
	/// <summary>
	/// The guard makes this a no-op whenever Quit is disabled, for example in loading mode.
	/// </summary>
	protected void OnQuit()
	{
		if(ButtonQuit.gameObject.activeInHierarchy && ButtonQuit.isEnabled)
		{
			FinishRegistrationMode = false;
			TweenScale tween = GetComponent<TweenScale>();
			tween.method = UITweener.Method.EaseOut;
			tween.duration = 0.25f;
			tween.Play(false);
			// The delay matches the 0.25 s tween, so the object is turned off only after it has
			// shrunk.
			Invoke("CloseUI",0.25f);
		}
	}

	/// <summary>
	/// Facebook logout calls this directly, which skips both the tween and the Quit check.
	/// </summary>
	protected void CloseUI()
	{
		gameObject.SetActive(false);
		GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden",false);

		if (dLoginClosed != null)
		{
			dLoginClosed();
		}
	}

	/// <summary>
	/// Also scheduled 30 s after an ATTACK session failure, so in that case login continues as if
	/// it had succeeded.
	/// </summary>
	private void LanritroNetLoginSucceeded()
	{
		EnableButtons(true);
		LblStatus.text = Localization.instance.Get("LoginStatusSuccess");
		SwitchToLoadingMode();

		LoginSequenceFinished();
		
		DoNotCallSwitchToOnlineMode = false;

		Debug.LogWarning("EndOfUberNetLoginSucceeded");
	}
	/// <summary>
	/// Only ATTACK and ERROR change the status; other reasons are ignored, and no branch changes
	/// the buttons.
	/// </summary>
	private void UberNetSessionFailed(UberNet.ESessionFailedReason reason)
	{
		switch(reason)
		{
		case UberNet.ESessionFailedReason.ATTACK:
			//do the timer
			LblStatus.text = Localization.instance.Get("LoginSessionAttack");
			Invoke("LanritroNetLoginSucceeded", 30);
			break;

		case UberNet.ESessionFailedReason.ERROR:
			//can't connect
			LblStatus.text = Localization.instance.Get("LoginSessionError");
			break;

		default:
			break;
		}
	}
	private void LanritroNetLoginFailed(string err)
	{
		EnableButtons(true);
		// err is used as a localization key and added to the failure prefix.
		LblStatus.text = Localization.instance.Get("LoginStatusFailed") + Localization.instance.Get(err);
		DoNotCallSwitchToOnlineMode = false;
	}
	/// <summary>
	/// Polls once per second until Start has set bLevelLoaded, then replaces the scene with Base.
	/// </summary>
	private void LoadMainLevel()
	{
		if (bLevelLoaded)
		{
			Application.LoadLevel("Base");
		}
		else
		{
			Invoke("LoadMainLevel", 1.0f);
		}
	}

	/// <summary>
	/// Virtual so subclasses can change what happens after login; this default waits 0.01 s before
	/// loading.
	/// </summary>
	protected virtual void LoginSequenceFinished()
	{
		SwitchToLoadingMode();
		Invoke("LoadMainLevel",0.01f); //seems to need some delay here?
	}
	//Alternate login methods

	private void GameCenterLoginClicked()
	{
		EnableButtons(false);
		LblStatus.text = "Doing GameCenter auth...";
		// Receives this GameObject; GameCenterLoginFinished turns the buttons back on.
		UberNet.StartGameCenterLogin(gameObject);
	}
	private void GameCenterLoginFinished(bool bSuccess)
	{
		EnableButtons(true);
		LblStatus.text = "GameCenter auth " + (bSuccess ? "Succeeded" : "Failed");
	}

	/// <summary>
	/// Acts as a toggle. If Facebook is logged in it logs out and closes the panel at once;
	/// otherwise it starts a Facebook login flagged as an account transfer.
	/// </summary>
	private void FacebookLoginClicked()
	{
		if(UberNet.fb.IsLoggedIn)
		{
			UberNet.PutEventExternal("UI.LogoutFacebook");
			UberNet.FacebookLogout();
			CloseUI();

		}
		else
		{
			UberNet.PutEventExternal("UI.ConnectFacebook");
			UberNet.LoginForAccountTransfer = true;
			EnableButtons(false);
			LblStatus.text = "Doing Facebook auth...";
			// Started before the login call. The coroutine assigns ConfirmResponse before its
			// first yield, so the response exists before FacebookLoginAuth can run.
			StartCoroutine(WaitForFacebook());
			UberNet.StartFacebookLogin(this);
		}
	}
	private IEnumerator WaitForFacebook()
	{
		ConfirmResponse = new PanelConfirmDialog.DialogResponse();
		// The one-second delay lets a quick auth result skip the waiting dialog entirely.
		yield return new WaitForSeconds(1);

		if(!ConfirmResponse.bCancel)
		{
			yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("FacebookLoginWait", ConfirmResponse, true,false));
		}

		//did it get cancelled?
		if (ConfirmResponse.bCancel)
		{
			//it did, don't do anything because the onFacebookLoginFinished will be fired
		}
		else
		{
			//it didn't
			EnableButtons(true);
			// Setting this to null makes a late FacebookLoginAuth ignore its result.
			ConfirmResponse = null;
			LblStatus.text = "Facebook auth cancelled";
			UberNet.CancelFacebookLogin();
		}
	}
	private void FacebookLoginAuth(bool bSuccess)
	{
		print("FacebookLoginAuth");
		// Acts only while a wait coroutine is pending.
		if (ConfirmResponse != null)
		{
			LblStatus.text = "Facebook auth " + (bSuccess ? "Succeeded, logging in" : "Failed");
			ConfirmResponse.bCancel = true;
			if (!bSuccess)
			{
				// On success the buttons stay disabled until FacebookLoginFinished.
				EnableButtons(true);
			}
			else if (!TutorialManager.instance.FacebookCapsGiven)
			{
				// The flag is set before the credits are granted, so the 100 credits are given at
				// most once.
				TutorialManager.instance.FacebookCapsGiven = true;
				GameObject.Find("Player").BroadcastMessage("ModifyCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 100, "Facebook",false));
			}
		}
	}
	private void FacebookLoginFinished(bool bSuccess)
	{
		//once they're logged in, get rid of the button
		//only want one facebook connection per client
		//this is a session only callback, no need to set a facebook only variable
		EnableButtons(true);
		LblStatus.text = "Logged in";
		// Facebook is now logged in, so SetUberNetButton hides the UberNet button.
		SetUberNetButton();
	}

	private void TwitterLoginClicked()
	{
		EnableButtons(false);
		LblStatus.text = "Doing Twitter auth...";
		// Same pattern as Facebook, but with no delay: the dialog opens straight away.
		StartCoroutine(WaitForTwitter());
		UberNet.StartTwitterLogin(this);
	}
	private IEnumerator WaitForTwitter()
	{
		ConfirmResponse = new PanelConfirmDialog.DialogResponse();
		yield return StartCoroutine(PanelConfirmDialog.Open("Twitter...", "If you do not see a Twitter login prompt, click the Twitter button below this window.", "cancel","cancel", ConfirmResponse));
		//did it get cancelled?
		if (ConfirmResponse.bCancel)
		{
			//it did, don't do anything because the onTwitterLoginFinished will be fired
		}
		else
		{
			//it didn't
			EnableButtons(true);
			ConfirmResponse = null;
			LblStatus.text = "Twitter auth cancelled";
			UberNet.CancelTwitterLogin();
		}		
	}
	private void TwitterLoginAuth(bool bSuccess)
	{
		if (ConfirmResponse != null)
		{
			// Clears nothing on success; the buttons stay disabled until TwitterLoginFinished.
			LblStatus.text = "Twitter auth " + (bSuccess ? "Succeeded" : "Failed");
			ConfirmResponse.bCancel = true;
			if (!bSuccess)
			{
				EnableButtons(true);
			}
		}
	}
	private void TwitterLoginFinished(bool bSuccess)
	{
		EnableButtons(true);
		LblStatus.text = "Twitter auth " + (bSuccess ? "Succeeded" : "Failed");
	}

	private void AutoLoginClick()
	{
		EnableButtons(false);
		// The buttons come back on in the login success or failure handler.
		UberNet.CoroutineHost.StartCoroutine(UberNet.AutoLogin(this));
	}

	protected void EnableButtons(bool bEnable)
	{
		bButtonsEnabled = bEnable;

		// The four inputs are switched even when their group is hidden.
		InputName.enabled = bEnable;
		InputPassword.enabled = bEnable;
		InputRepeatPassword.enabled = bEnable;
		InputEmail.enabled = bEnable;

		// Only active buttons are changed, so buttons in hidden groups, such as Register while in
		// login mode, keep their state. Enabling turns on every active button, including Register
		// and Set; SetDisplayNameInput then disables Set again if the name is unchanged.
		UIButton[] buttons = GetComponentsInChildren<UIButton>(false); //only active ones - bIncludeInactive == false

		foreach (UIButton but in buttons)
		{
			but.isEnabled = bEnable;
		}

		if (bEnable)
		{
			//this might change the default display name
			SetDisplayNameInput();
		}
	}
	/// <summary>
	/// Clears both password fields and keeps Register disabled until ValidateRegistration passes.
	/// </summary>
	private void SwitchToRegisterMode()
	{
		SwitchToRegisterButton.isChecked = true;
		UberNetGroup.SetActive(true);
		SharedMode.SetActive(true);
		LoginMode.SetActive(false);
		RegisterMode.SetActive(true);
		InputPassword.text = string.Empty;
		InputRepeatPassword.text = string.Empty;
		ButtonRegister.isEnabled = false;
		LoadingMode.SetActive(false);
		ButtonQuit.isEnabled = true;
		UpsellMode.SetActive(false);
		SetFacebookButton();
		SetUberNetButton();
	}
	/// <summary>
	/// Each mode setter sets all the groups together, so two modes are never shown at once.
	/// </summary>
	private void SwitchToLoginMode()
	{
		SwitchToLoginButton.isChecked = true;
		UberNetGroup.SetActive(true);
		SharedMode.SetActive(true);
		LoginMode.SetActive(true);
		RegisterMode.SetActive(false);
		LoadingMode.SetActive(false);
		ButtonQuit.isEnabled = true;
		UpsellMode.SetActive(false);
		SetFacebookButton();
		SetUberNetButton();
	}

	private void SwitchToLoadingMode()
	{
		UberNetGroup.SetActive(false);
		SharedMode.SetActive(true);
		LoginMode.SetActive(false);
		RegisterMode.SetActive(false);
		LoadingMode.SetActive(true);
		// Quit is disabled here, so OnQuit cannot close the panel during loading.
		ButtonQuit.isEnabled = false;
		UpsellMode.SetActive(false);
		SetFacebookButton();
		SetUberNetButton();
	}
	private void SetToDisplayNameMode()
	{
		UberNetGroup.SetActive(false);
		SharedMode.SetActive(true);
		LoginMode.SetActive(false);
		RegisterMode.SetActive(false);
		LoadingMode.SetActive(false);
		ButtonQuit.isEnabled = true;
		UpsellMode.SetActive(false);
		SetFacebookButton();
		SetUberNetButton();
	}

	private void SetUpsellMode()
	{
		UberNetGroup.SetActive(false);
		SharedMode.SetActive(true);
		LoginMode.SetActive(false);
		RegisterMode.SetActive(false);
		LoadingMode.SetActive(false);
		ButtonQuit.isEnabled = true;
		UpsellMode.SetActive(true);
		SetFacebookButton();
		SetUberNetButton();
	}
	/// <summary>
	/// Shown when the panel opens. It shows the upsell when Facebook is available but not logged
	/// in, no Facebook id is linked and there is no UberName.
	/// </summary>
	private void SetDefaultMode()
	{
		UberNetGroup.SetActive(false);
		SharedMode.SetActive(true);
		LoginMode.SetActive(false);
		RegisterMode.SetActive(false);
		LoadingMode.SetActive(false);
		ButtonQuit.isEnabled = true;

		if(UberNet.fb != null && !UberNet.fb.IsLoggedIn && string.IsNullOrEmpty(UberNet.UberNetFacebookId) && UberNet.UberName == string.Empty)
		{
			//show upsell
			UpsellMode.SetActive(true);
		}
		else
		{
			UpsellMode.SetActive(false);
		}
		SetFacebookButton();
		SetUberNetButton();
	}

	private void OnResetPassword()
	{
		UberNet.ResetPassword();
	}

	/// <summary>
	/// All three non-null branches enable the button; only the label changes. It reads Logout when
	/// logged in and the profile is not yet loaded or matches the linked id. It reads Connect when
	/// no id is linked. Otherwise it reads Login, which covers a linked account that is logged out
	/// or logged in as a different Facebook user.
	/// </summary>
	private void SetFacebookButton()
	{
		if (UberNet.fb == null)
		{
			FacebookButton.SetActive(false);
		}
		else if (UberNet.fb.IsLoggedIn && (!UberNet.fb.MeRequestComplete || (UberNet.fb.GetMeInfo("id") as string) == UberNet.UberNetFacebookId))
		{
			FacebookButton.GetComponent<UIButton>().isEnabled = true;
			FacebookButton.GetComponentInChildren<UILabel>().text = Localization.instance.Get("FacebookLogout");
		}
		else if (string.IsNullOrEmpty(UberNet.UberNetFacebookId))
		{
			FacebookButton.GetComponent<UIButton>().isEnabled = true;
			FacebookButton.GetComponentInChildren<UILabel>().text = Localization.instance.Get("ConnectViaFacebook");

		}
		else
		{
			FacebookButton.GetComponent<UIButton>().isEnabled = true;
			FacebookButton.GetComponentInChildren<UILabel>().text = Localization.instance.Get("Login");
		}
	}
	/// <summary>
	/// The label follows UberName. The button is visible only while Facebook is not logged in, and
	/// is left as it is when Facebook is missing.
	/// </summary>
	private void SetUberNetButton()
	{
		UILabel label = UberNetButton.GetComponentInChildren<UILabel>();
		if(label != null){
			
			if (UberNet.UberName != string.Empty){
				label.text = Localization.instance.Get("ConnectedViaUberNet");
			}
			else{
				label.text = Localization.instance.Get("ConnectViaUberNet");
			}
		}

		if(UberNet.fb != null)
		{
			UberNetButton.SetActive(!UberNet.fb.IsLoggedIn);
		}
	}

	private void RegisterClicked()
	{
		EnableButtons(false);

		string UserName = InputName.text;
		string Password = InputPassword.text;
		string Repeated = InputRepeatPassword.text;
		string Email = InputEmail.text;

		UberNet.LoginForAccountTransfer = false;

		// With FinishRegistrationMode set and no UberName, the current account is completed;
		// otherwise a separate account is registered.
		if (FinishRegistrationMode && (UberNet.UberName == null || UberNet.UberName == string.Empty))
		{
			//prevent copying base when using uberNET login
			PlayerManager.DoNotCopyBase = false;
			try
			{
				// Set before the start, so the flag is already true while CompleteRegistration
				// runs.
				DoNotCallSwitchToOnlineMode = true;
				UberNet.CoroutineHost.StartCoroutine(UberNet.CompleteRegistration(UserName, Email, Password, Repeated, InputDisplayName.text, this));
			}
			catch (Exception e)
			{
				//bail
				Debug.LogException(e);
				LblStatus.text = e.Message;
				EnableButtons(true);
			}
		}
		else
		{
			//logged out and don't have an existing uber, or not logged out
			//prevent copying base when using uberNET login, but make sure it's restored if it can't register
			PlayerManager.DoNotCopyBase = true;
			UberNet.CoroutineHost.StartCoroutine(UberNet.RegisterUser(UserName, Email, Password, Repeated, this));
		}
	}

	private void UberNetRegisterSucceeded()
	{
		LblStatus.text = Localization.instance.Get("RegisterSuccess");
		SwitchToLoginMode();
	}
	private void UberNetRegisterFailed(string err)
	{
		DoNotCallSwitchToOnlineMode = false;
		EnableButtons(true);
		// err is added to the key, giving a distinct message for each error code.
		LblStatus.text = Localization.instance.Get("RegisterError" + err);
	}

	private void OnNameChange(UIInputChangeNotify nameField)
	{
		// Login mode skips validation, so Register stays as it was.
		if (IsLoginMode) return;
		ValidateRegistration();
	}
	private void OnPasswordChange(UIInputChangeNotify pwField)
	{
		if (IsLoginMode) return;
		ValidateRegistration();
	}
	private void OnEmailChange(UIInputChangeNotify emailField)
	{
		if (IsLoginMode) return;
		ValidateRegistration();
	}
	/// <summary>
	/// Checks run in order, and the first failure disables Register and shows only its own message.
	/// For example, "ab" passes the letters-and-digits check, then fails the length check, and "%d"
	/// in the message becomes 3.
	/// </summary>
	protected void ValidateRegistration()
	{
		string UserName = InputName.text;
		if (!userNameRegex.IsMatch(UserName))  // only allow letters and digits
		{
			ButtonRegister.isEnabled = false;
			LblStatus.text = Localization.instance.Get("RegisterInvalidUsername");
			return;
		}

		if (UserName.Length < MinUsernameLength)
		{
			ButtonRegister.isEnabled = false;
			LblStatus.text = Localization.instance.Get("RegisterUsernameMinLength").Replace("%d", MinUsernameLength.ToString());
			return;
		}

		string Password = InputPassword.text;
		if (Password.Length < MinPasswordLength)
		{
			ButtonRegister.isEnabled = false;
			LblStatus.text = Localization.instance.Get("RegisterPasswordMinLength").Replace("%d", MinPasswordLength.ToString());
			
			return;
		}

		string Repeated = InputRepeatPassword.text;
		if (Repeated != Password)
		{
			ButtonRegister.isEnabled = false;
			LblStatus.text = Localization.instance.Get("RegisterPasswordMatch");
			return;
		}

		string Email = InputEmail.text;
		// An empty address is rejected before the regex runs.
		if (Email.Length == 0)
		{
			ButtonRegister.isEnabled = false;
			LblStatus.text = Localization.instance.Get("RegisterEmailInvalid");
			return;
		}
		if (!IsValidEmail(Email))
		{
			ButtonRegister.isEnabled = false;
			LblStatus.text = Localization.instance.Get("RegisterEmailInvalid");
			return;
		}

		LblStatus.text = string.Empty;
		ButtonRegister.isEnabled = true;
	}

	private bool IsValidEmail(string strIn) {
        return emailRegex.IsMatch(strIn);
	}

	/// <summary>
	/// Only in NORMAL game mode; it also switches the panel on without going through OpenLogin.
	/// </summary>
	public void FinishRegistration()
	{

		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			FinishRegistrationMode = true;
			gameObject.SetActive(true);
			SwitchToRegisterMode();
		}
	}


	public void SwitchLogin()
	{
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			// Also sets the registration flag, so a login started from here counts as an account
			// transfer.
			FinishRegistrationMode = true;
			gameObject.SetActive(true);
			SwitchToLoginMode();
		}
	}


	/// <summary>
	/// A player with no persistent login is asked twice before the switch, and accepting the second
	/// prompt means the base is not copied. Accepting the first prompt goes to registration
	/// instead. Declining either prompt leaves the panel as it is.
	/// </summary>
	private IEnumerator ChangeUserClickImpl()
	{
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			PlayerManager.DoNotCopyBase = false;
			//will either need to connect uber or just login with existing info
			
			//first check if the user has been connected to uberNET
			PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
			if (!UberNet.HasPersistentLogin)
			{
				
				yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("SwitchUserNoPersistentLoginPromptCreate", response));
				//yes, connect uber now, no, are they sure, stay if not
				if (response.bAcceptClicked)
				{
					//yes, connect uber now
					FinishRegistration();
				}
				else if (response.bCancel)
				{
					//no, stay if not
					response = new PanelConfirmDialog.DialogResponse();
					yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("SwitchUserNoPersistentLoginAbsolutelySure", response));
					if (response.bAcceptClicked)
					{
						//are they sure, continue
						//no, stay if not
						
						//prevent copying base when using uberNET login
						PlayerManager.DoNotCopyBase = true;
						
						SwitchLogin();
					}
				}
				
			}
			else
			{
				//prevent copying base when using uberNET login
				PlayerManager.DoNotCopyBase = true;
				SwitchLogin();
			}
			
		}
	}


	#region GooglePlay
	
	private void SetGooglePlayButton()
	{
		// The button is always shown; only its label shows the sign-in state.
		this.GooglePlayButton.SetActive(true);
		if (PlayGameServices.isSignedIn())
		{
			this.GooglePlayText.text = Localization.instance.Get("GooglePlaySignOut");
		}
		else
		{
			this.GooglePlayText.text = Localization.instance.Get("GooglePlaySignIn");
		}

		// The handlers are added here each time; Start calls this once.
		UberNet.GooglePlaySignoutEvent+= this.OnGooglePlaySignout;
		GPGManager.authenticationFailedEvent+=this.OnGooglePlayAuthFail;
		GPGManager.authenticationSucceededEvent+=this.OnGooglePlayAuthSuccess;
	}

	/// <summary>
	/// Toggles between Google Play sign-out and authentication.
	/// </summary>
	private void OnGooglePlay()
	{
		if(PlayGameServices.isSignedIn())
		{
			UberNet.SignOutGooglePlayGames();
		}
		else
		{
			PlayGameServices.authenticate();
		}
	}

	private void OnGooglePlaySignout()
	{
		this.GooglePlayText.text = Localization.instance.Get("GooglePlaySignIn");
		this.GooglePlayButton.GetComponent<UIButton>().isEnabled = true;
	}
	
	private void OnGooglePlayAuthFail( string reason )
	{
		this.GooglePlayButton.GetComponent<UIButton>().isEnabled = true;
	}
	
	private void OnGooglePlayAuthSuccess( string user_id )
	{
		this.GooglePlayButton.GetComponent<UIButton>().isEnabled = true;
		this.GooglePlayText.text = Localization.instance.Get("GooglePlaySignOut");
		
	}

	#endregion
	

}
