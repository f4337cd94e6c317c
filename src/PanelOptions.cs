/*
 * Runs the options panel. It scales in and out with a TweenScale, and the panel is hidden and
 * volumes are saved after the close tween ends. It enables coupon redemption for logged-in users
 * and keeps the four volume sliders in step with AudioManager. It also starts the confirmed
 * start-over reset, the login screen and the credits.
 */
using UnityEngine;

using System.Collections;

public class PanelOptions : MonoBehaviour
{
	public UIButton RedeemButton;
	public UIInput InputField;
	public GameObject DebugOnlyButtons;
	
	[EnumArrayAttr(typeof(AudioManager.VolumeBuckets))]
	public UISlider[] VolumeSliders;
	
	void Start () {
		RedeemButton.isEnabled = false;
		// The debug-only buttons are visible only when cheats are enabled.
		DebugOnlyButtons.SetActive( PlayerManager.CheatsEnabled );
	}

	public void Init()
	{
		UberNet.PutEventExternal ("UI.Options.Open", string.Empty);
		gameObject.SetActive (true);
		
		TweenScale tweener = GetComponent < TweenScale >();
		tweener.method = UITweener.Method.BounceIn;
		tweener.duration = 0.5f;
		tweener.Play(true);
		
		// Coupon entry is shown only while logged in to UberNet.
		InputField.gameObject.SetActive( UberNet.IsLoggedIn );
		RedeemButton.gameObject.SetActive( UberNet.IsLoggedIn );
			
		this.SetupVolume();
	}
	
	public void OnClose() {
		TweenScale tweener = GetComponent < TweenScale >();
		tweener.method = UITweener.Method.EaseOut;
		tweener.duration = 0.25f;
		tweener.Play( false );
		
		// The delay matches the 0.25 s reverse tween, so the panel is hidden and volumes are saved
		// after it has shrunk.
		Invoke("ClosePanel", 0.25f);
    }
	
	private void ClosePanel() {
		gameObject.SetActive( false );
		this.SaveVolumes();
	}
	
	void OnCodeChange ( UIInputChangeNotify codeField ) {
		// Redeem becomes clickable at five characters or more.
		RedeemButton.isEnabled = codeField.text.Length > 4;
	}

	void OnSubmitCode ( string text ) {
		StartCoroutine( DoRedeemCoupon( text ) );
	}
		
	void RedeemClick( GameObject btn ) {
		OnSubmitCode( InputField.text );
	}
	
	IEnumerator DoRedeemCoupon( string text ) {
		PanelBlockingDialog.OpenLocalized("RedeemingCoupon", false);
		GameObject monetizationObj = GameObject.Find( "Monetization" );
		UberNetProductManager uberNetPM;
		// Waits a frame at a time until the "Monetization" object has a ready
		// UberNetProductManager, and only then starts the redemption.
		do {
			uberNetPM = monetizationObj.GetComponent < UberNetProductManager >();
			if(uberNetPM == null || !uberNetPM.IsReady) {
				yield return 0;
			}
		} while( uberNetPM == null || !uberNetPM.IsReady );
		
		StartCoroutine( uberNetPM.RedeemCoupon( text ) );
	}
	
	void StartOverClick( GameObject obj ) {
		StartCoroutine(StartOverImpl());
	}
	
	IEnumerator StartOverImpl()
	{
		PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
		// The confirm dialog coroutine writes the user's choice into response, and this waits for
		// it to finish.
		yield return StartCoroutine( PanelConfirmDialog.OpenLocalized(
			"ResetConfirm", response, false, false ) );
		
		// Accepting resets the tutorial's first-load state and the player data, then closes the
		// panel. Declining leaves everything unchanged.
		if (response.bAcceptClicked) {
			PlayerManager plyr = GameObject.Find( "Player" ).GetComponent < PlayerManager >();
			if ( plyr != null )
			{
				plyr.TutorialMan.GetComponent<TutorialManager> ().ResetFirstLoad ();
				plyr.DebugReset();
			}
			OnClose();	
		}
	}
	
	void ChangeUserClick( GameObject obj ) {
		GameObject.Find( "Player" ).GetComponent < UIPanelReferences >().LoginPanel.GetComponent < LoginUI >().OpenLogin(null);
	}
	
	void OnMusicChange(float stepValue) {
		AudioManager.SetVolume( AudioManager.VolumeBuckets.MUSIC, stepValue );
	}
	
	void OnEffectsChange(float stepValue) {
		AudioManager.SetVolume( AudioManager.VolumeBuckets.EFFECTS, stepValue );
	}
	
	void OnUIChange(float stepValue) {
		AudioManager.SetVolume( AudioManager.VolumeBuckets.UI, stepValue );
	}
	
	void SetupVolume() {
		// Walks the buckets by integer value from MASTER up to, but not including, 4, and uses
		// each as an index into VolumeSliders. Null slots are skipped.
		for( AudioManager.VolumeBuckets bucket = AudioManager.VolumeBuckets.MASTER;
			 (int) bucket < 4;
			 bucket++ ) 
		{
			UISlider slider = VolumeSliders[(int) bucket];
			if( slider != null ) {
				slider.sliderValue = AudioManager.GetVolume( bucket );
			}
		}
	}
	
	void SaveVolumes() {
		AudioManager.SaveVolumes();
	}
	
	void CreditsClick()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().Credits.SetActive( true );
		GameObject.Find("Player").GetComponent<UIPanelReferences>().Credits.GetComponent<CreditsUI>().Init();
	}
	
	private void OnEscape() {
		// Escape closes the options only when the credits are not showing.
		if( GameObject.Find("Player").GetComponent<UIPanelReferences>().Credits.activeSelf == false ) {
			this.OnClose();
		}
	}
}
