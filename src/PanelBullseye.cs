/*
 * Runs a timed mini game where the player taps reward buttons that pop out around a bullseye. Open
 * hides other UI panels, spawns the bullseye and moves the camera, and a countdown then starts two
 * coroutines that share fTimeLeft: MiniGameImpl writes the seconds left and PlayMiniGameImpl reads
 * them to spawn buttons faster and with shorter lives. Collected amounts come in through AddReward
 * and raise the pickup sound pitch. When time runs out, a card pack is opened and given to the
 * player and the game autosaves. EndImpl then restores the camera, panels and music, and the
 * ending flag keeps it from starting twice.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PanelBullseye : MonoBehaviour
{
	public float MiniGameDuration = 20f;
	public float TicketWeight = 800f;
	public float CapsWeight = 200f;
	public float ButtonRandX = 230f;
	public float ButtonRandY = 310f;
	public float CamTime = 2f;
	public Vector3 TargetCamRot = new Vector3(0.0f, 60f, -80f);
	public float TargetFOV = 10f;
	public Vector3 TargetCamPos = new Vector3(0.0f, -50f, 0.0f);
		
	public float StartPitch = 0.5f;
	public float EndPitch = 1.5f;
	public float PitchDelta = 0.05f;
	/// <summary>
	/// Pitch of the pickup sounds: reset to StartPitch in Open and raised by AdjustPitch on each
	/// pickup.
	/// </summary>
	private float curPitch = 0.5f;
	
	public GameObject MiniGame;
	/// <summary>
	/// Holds whole seconds remaining, and PlayMiniGameImpl reads it to pick its spawn tier.
	/// </summary>
	private float fTimeLeft;
	public UILabel MiniGameTimer;
	public GameObject MiniGameTimerObj;
	public GameObject BullseyePrefab;
	public GameObject CardFoundObj;
	public GameObject CardFXObj;
	public ParticleSystem CardFXPS;
	public GameObject TicketsButtonPrefab;
	public GameObject CapsButtonPrefab;
	public CardPackInfo CardPackFinalReward;
	public GameObject RewardParentObj;
	public Transform RewardStartPos;
	
	public GameObject Countdown;
	public UILabel CountdownLabel;

	public UILabel TicketsWonLabel;
	public UILabel CapsWonLabel;
	
	private int TicketsWon = 0;
	private int CapsWon = 0;
	
	public AudioCue TicketsCollectSound;
	public AudioCue CapsCollectSound;
	
	public UIPanel[] PanelsToDisable;
	
	private float initialFOV;
	private Quaternion initalCameraRot;
	private Quaternion targCamRot;
	
	private Vector3 initialCamPos;
	
	private bool ending = false;
	private GameObject bullseye;
	private Animator bullseyeAnim;
	/// <summary>
	/// Suffix of the animator bool "Throw"+n, set to 1 in Open and raised once per spawn tier
	/// change.
	/// </summary>
	private int bullseyeAnimNum;
	
	private int buttonCount = 0;
	
	[AudioCueRefAttr]
	public AudioCue CountdownCue;
	[AudioCueRefAttr]
	public AudioCue GoCue;
	[AudioCueRefAttr]
	public AudioCue PrizeCue;

	public void Open(Vector3 spawnLoc)
	{
		GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.BULLSEYE);
		
		CardFoundObj.SetActive(false);
		CardFXObj.SetActive(false);
		
		gameObject.SetActive(true);
		MiniGameTimerObj.SetActive(false);
		
		TicketsWon = 0;
		CapsWon = 0;
		curPitch = StartPitch;
		TicketsWonLabel.text = TicketsWon.ToString();
		CapsWonLabel.text = CapsWon.ToString();
		
		foreach(UIPanel panel in PanelsToDisable)
		{
			if(panel != null)
			{
				panel.enabled = false;
			}
			else
			{
				Debug.LogWarning("Missing panel reference in PanelBullseye.");
			}
		}
		
		// This coroutine runs alongside the countdown, which waits CamTime before showing its
		// first number.
		StartCoroutine(CameraMovement(spawnLoc));
		
		ending = false;
		bullseyeAnimNum = 1;
		
		// The bullseye is placed at height 0.1 whatever the height of spawnLoc.
		spawnLoc.y = 0.1f;
		bullseye = Instantiate(BullseyePrefab, spawnLoc, Quaternion.identity) as GameObject;
		bullseyeAnim = bullseye.GetComponentInChildren<Animator>();
		
		StartCoroutine("StartCountdownImpl");
	}
	

	private IEnumerator CameraMovement(Vector3 spawnLoc)
	{
		// The start values are read only after centering finishes, so EndImpl returns the camera
		// to the centered view, not to where it stood before Open.
		yield return StartCoroutine(TutorialManager.CenterCamera(spawnLoc, new Vector3(0.0f, 0.0f, 0.0f), 500f, -0.5f, -0.5f));
		
		initialFOV = Camera.main.fieldOfView;
		TweenCamFOV(TargetFOV);
		
		initalCameraRot = Camera.main.transform.rotation;
		targCamRot = Quaternion.Euler(TargetCamRot);
		TweenCamRot(targCamRot);
		
		initialCamPos = Camera.main.transform.position;
		Vector3 tcp = spawnLoc+TargetCamPos;
		TweenCamPos(tcp);
	}
	
	private IEnumerator StartCountdownImpl()
	{
		yield return new WaitForSeconds(CamTime);
		
		Countdown.SetActive(true);
		
		yield return 0;
		
		TweenScale ts = Countdown.GetComponent<TweenScale>();
		
		// Steps 0 to 2 show 3, 2 and 1, and step 3 shows "Go". Each step lasts 0.75 + 0.25
		// seconds, so the countdown takes about 4 seconds.
		for(int i = 0; i < 4; i++)
		{
			if(i == 3)
			{
				CountdownLabel.text = Localization.instance.Get("Go");
				
				GoCue.Play();
			}
			else
			{
				CountdownLabel.text = (3-i).ToString();
				
				CountdownCue.Play();
			}
			
			ts.method = UITweener.Method.BounceIn;
			ts.duration = 0.25f;
			ts.Play(true);
			
			yield return new WaitForSeconds(0.75f);
		
			ts.method = UITweener.Method.EaseOut;
			ts.duration = 0.25f;
			ts.Play(false);
			
			yield return new WaitForSeconds(0.25f);
		}
		
		// Started by name because StopCoroutine(string) in EndMiniGame and EndImpl can only stop
		// coroutines that were started by name.
		StartCoroutine("PlayMiniGameImpl");
		StartCoroutine("MiniGameImpl");
	}
	
	private IEnumerator MiniGameImpl()
	{
		fTimeLeft = MiniGameDuration;
		MiniGameTimerObj.SetActive(true);
		// Counts from the truncated duration down to 1, one tick per second. A duration of 20.5
		// gives 20 ticks, and fTimeLeft is left at 1 when the loop ends.
		for(int i = (int)MiniGameDuration; i > 0; i--)
		{
			MiniGameTimer.text = i.ToString();
			fTimeLeft = i;
			yield return new WaitForSeconds(1.0f);
		}
		
		// Stops spawning, but buttons already on screen stay until their own lifetime ends.
		EndMiniGame();
		
		bullseyeAnim.SetBool("Throw5", true);
		yield return new WaitForSeconds(1.25f);
		
		CreateCardFound();
		
		MiniGameTimerObj.SetActive(false);
		
		yield return new WaitForSeconds(0.75f);
		
		CardFXObj.SetActive(true);
		CardFXPS.Play();
		
		GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
		
		yield return new WaitForSeconds(1.0f);
		
		// If a close message already started the shutdown, it is not started again.
		if(!ending)
		{
			StartCoroutine("EndImpl");
		}
	}
	
	private IEnumerator PlayMiniGameImpl()
	{
		Countdown.SetActive(false);
		MiniGame.SetActive(true);
		
		yield return 0;
		
		float f = MiniGameDuration;
		float ivl = 1.5f;
		float mod = 1.0f;
		float lastMod = mod;
		
		buttonCount = 0;
		
		// f is not changed inside the loop, so spawning goes on until EndMiniGame or EndImpl stops
		// this coroutine.
		while(f > 0.0f)
		{
			// With 20 seconds, a button spawns every 1.5 s at full life from 20 to 15, every 1 s
			// at 0.875 life from 14 to 10, every 0.5 s at 0.75 from 9 to 5, and every 0.25 s at
			// 0.625 below 5.
			if(fTimeLeft < 5.0f)
			{
				ivl = 0.25f;
				mod = 0.625f;
			}
			else if(fTimeLeft < 10.0f)
			{
				ivl = 0.5f;
				mod = 0.75f;
			}
			else if(fTimeLeft < 15.0f)
			{
				ivl = 1.0f;
				mod = 0.875f;
			}
			
			CreateRandomButton(mod);
			bullseyeAnim.SetBool("Throw"+bullseyeAnimNum.ToString(), true);
			
			// fTimeLeft only falls, so mod changes at most three times and the throw animations go
			// from Throw1 up to at most Throw4. MiniGameImpl sets Throw5 at the end.
			if(lastMod != mod)
			{
				bullseyeAnimNum++;
				lastMod = mod;
			}
			
			yield return new WaitForSeconds(ivl);
			
			bullseyeAnim.SetBool("Throw"+bullseyeAnimNum.ToString(), false);
			// Leaves one frame with the bool cleared before the next throw sets it again.
			yield return 0;
		}
	}
	
	private void CreateCardFound()
	{	
		PrizeCue.Play();
		
		CardFoundObj.SetActive(true);
		CardFoundObj.transform.position = GetStartPosition(RewardParentObj.transform.position.z);
		TweenPosition.Begin(CardFoundObj, 0.1f, RewardParentObj.transform.position);
		TweenScale ts = TweenScale.Begin(CardFoundObj, 0.25f, Vector3.one);
		ts.from = Vector3.zero;
		ts.method = UITweener.Method.BounceIn;
		
		// All cards in the pack go to the player, but only the first one is shown on the card
		// display.
		List<CardInfo> cards = CardPackFinalReward.OpenBoosterPack();
		
		PlayerManager pm = GameObject.Find("Player").GetComponent<PlayerManager>();
		pm.BroadcastMessage("GiveCards", cards);
		
		CardFoundObj.GetComponent<CardUIPartsReference>().UpdateParts(cards[0]);
		CardFoundObj.SendMessage("OverrideCount", 1);
		CardFoundObj.SendMessage("SetCardRevealed", cards[0]);
	}
	
	private void AddToTickets(int amt)
	{
		TicketsWon += amt;
		TicketsWonLabel.text = TicketsWon.ToString();
		
		TicketsCollectSound.Play();
		AdjustPitch();
	}
	
	private void AddToCaps(int amt)
	{
		CapsWon += amt;
		CapsWonLabel.text = CapsWon.ToString();
		
		CapsCollectSound.Play();
		AdjustPitch();
	}
	
	private void AdjustPitch()
	{
		// Each pickup raises the pitch by PitchDelta up to EndPitch. With the defaults, 0.5 + 20 ×
		// 0.05 reaches the 1.5 cap after 20 pickups.
		curPitch = Mathf.Min(EndPitch, curPitch+PitchDelta);
		TicketsCollectSound.BasePitch = curPitch;
		CapsCollectSound.BasePitch = curPitch;
	}
	
	/// <summary>
	/// CREDITS count toward caps, and any other currency type counts as tickets.
	/// </summary>
	private void AddReward(ModifyCurrencyParam param)
	{
		if(param.CurrencyType == GameCurrencyComponent.CurrencyTypes.CREDITS)
		{
			AddToCaps(param.DeltaAmount);
		}
		else
		{
			AddToTickets(param.DeltaAmount);
		}
	}
	
	private void CreateRandomButton(float lifeMod)
	{
		// With the default weights, rand falls in [0, 1000), and values above 200 pick tickets, so
		// about 80% of buttons are tickets.
		float prob = TicketWeight + CapsWeight;
		float rand = UnityEngine.Random.Range(0.0f, prob);
		GameObject buttonPrefab = CapsButtonPrefab;
		
		if(rand > CapsWeight)
		{
			buttonPrefab = TicketsButtonPrefab;
		}
		
		// Tries up to 10 more positions to avoid landing within 96 units of an existing child. If
		// every try overlaps, the last position is used anyway.
		int attempts = 10;
		Vector3 offset = Vector3.zero;
		offset.x = UnityEngine.Random.Range(-ButtonRandX, ButtonRandX);
		offset.y = UnityEngine.Random.Range(-ButtonRandY, ButtonRandY);
		
		while(IsOnTopOfAnotherButton(96.0f, offset) && attempts > 0)
		{
			offset.x = UnityEngine.Random.Range(-ButtonRandX, ButtonRandX);
			offset.y = UnityEngine.Random.Range(-ButtonRandY, ButtonRandY);
			
			attempts--;
		}
		
		GameObject butObj = NGUITools.AddChild(RewardParentObj, buttonPrefab, false);
		
		ButtonBullseyeReward b = butObj.GetComponent<ButtonBullseyeReward>();
		
		// The button's lifetime is scaled by the tier factor, so at 0.625 a button lives about 37%
		// shorter.
		b.SetLifeTime(b.LifeTime*lifeMod);
		
		Vector3 realOffset = RewardParentObj.transform.position + offset;
		Vector3 start = GetStartPosition(butObj.transform.position.z);
		
		// The tween target is set at world z of 0 while the start point keeps the button's own z.
		realOffset.z = 0f;
		
		butObj.transform.position = start;
		TweenPosition.Begin(butObj, 0.1f, realOffset);
		TweenRotation.Begin(butObj, 0.1f, Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(-5.0f, 5.0f)));
		
		Streak streak = butObj.GetComponentInChildren<Streak>();
		
		if(streak != null)
		{
			streak.DoStreak();
		}
		
		buttonCount++;
		
		// From the fifth button on, a tap hint is shown while nothing has been collected yet.
		if(buttonCount > 4 && CapsWon == 0 && TicketsWon == 0)
		{
			butObj.SendMessage("ShowTapHint");
		}
	}
	
	private Vector3 GetStartPosition(float z)
	{
		Vector3 pos = RewardStartPos.position;
		return new Vector3(pos.x, pos.y, z);
	}

	private bool IsOnTopOfAnotherButton(float dist, Vector3 v)
	{
		for(int i = 0; i < RewardParentObj.transform.childCount; i++)
		{
			if(Vector3.Distance(v, RewardParentObj.transform.GetChild(i).localPosition) < dist)
			{
				return true;
			}
		}
		
		return false;
	}
	
	private void EndMiniGame()
	{		
		StopCoroutine("PlayMiniGameImpl");
	}
	
	private void TweenCamFOV(float targFOV)
	{
		TweenFOV tween = TweenFOV.Begin(Camera.main.gameObject, CamTime, targFOV);
		tween.method = UITweener.Method.EaseInOut;
	}
	
	private void TweenCamRot(Quaternion targetRot)
	{
		TweenRotation tween = TweenRotation.Begin(Camera.main.gameObject, CamTime, targetRot);
		tween.method = UITweener.Method.EaseInOut;
	}
	
	private void TweenCamPos(Vector3 targetPos)
	{
		TweenPosition tween = TweenPosition.Begin(Camera.main.gameObject, CamTime, targetPos);
		tween.method = UITweener.Method.EaseInOut;
	}
	
	/// <summary>
	/// Starts the shutdown unless one is already running.
	/// </summary>
	private void OnClose()
	{
		if(!ending)
		{
			StartCoroutine("EndImpl");
		}
	}
	
	private void OnOpenSessionWait()
	{
		OnClose();
	}
	
	private IEnumerator EndImpl()
	{
		StopCoroutine("PlayMiniGameImpl");
		
		ending = true;
		
		TweenCamFOV(initialFOV);
		TweenCamRot(initalCameraRot);
		TweenCamPos(initialCamPos);
		
		bullseyeAnim.SetBool("Exiting", true);
		
		// The totals go into the event name, so 12 tickets and 3 caps are sent as
		// "Bullseye.Award.12.3".
		UberNet.PutEventExternal("Bullseye.Award."+TicketsWon+"."+CapsWon, "", null);
		
		// Waits for the camera tweens, which last CamTime, before handing the UI back.
		yield return new WaitForSeconds(CamTime);
		
		foreach(UIPanel pnl in PanelsToDisable)
		{
			if(pnl != null)
			{
				pnl.enabled = true;
			}
		}
	
		// Deactivating the object stops its coroutines, MiniGameImpl included if the game was
		// closed early. The lines below still run because this coroutine does not yield again.
		gameObject.SetActive(false);
		ending = false;
		
		GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.BASE);
		
		GameObject.Destroy(bullseye);
	}
}
