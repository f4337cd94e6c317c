/*
 * A sleeping creature that, on its first tap outside on-rails tutorial steps, pays one random
 * currency reward and then panics and leaves. OnPress runs GiveReward and then WakeUp, and each
 * checks its own flag, so later taps do nothing. GiveReward picks tickets or caps by weight,
 * credits the Player, shows a floating +amount label and spawns a particle burst sized by that
 * amount. WakeUp swaps the sleeping FX for panic FX, moves toward the command center and starts a
 * ten-second timer that destroys the object.
 */
using UnityEngine;
using System.Collections;

public class BadMonkey : MonoBehaviour
{

	public ModifyCurrencyParam[] RewardTickets;
	public GameObject TicketsFXPrefab;
	public Color TicketsTextColor;
	public ModifyCurrencyParam[] RewardCaps;
	public GameObject CapsFXPrefab;
	public Color CapsTextColor;
	
	public GameObject SleepingFX;
	public GameObject PanicFX;
	
	public float TicketWeight = 900.0f;
	public float CapsWeight = 100.0f;
	
	public GameObject HUDTextPrefab;
	public float FloatingTextDuration = .75f;
	public AudioCue WakeUpCue;
	
	private bool Rewarded;
	
	private bool Awakened;
	
	private Animator anim;
	
	private int lastAmt;
	
	ParticleSystem PSRetrieve;
	
	void Awake()
	{
		anim = GetComponent<Animator>();
		SleepingFX.SetActive(true);
	}
	
	#region Press
	//called when tapped
	public void OnPress(bool bIsPressed)
	{
		// Only a press counts, not a release, and none while the tutorial is on rails.
		if(bIsPressed && !TutorialManager.instance.IsOnRails()) 
		{
			GiveReward();
			WakeUp();
		}
	}
	
	//only gives reward the first time
	private void GiveReward()
	{
		if(!Rewarded)
		{
			// With the default weights of 900 and 100, the roll spans 0 to 1000 and caps win when
			// it lands at or below 100, about one tap in ten; otherwise the ticket defaults chosen
			// below stand.
			float TotalWeight = TicketWeight + CapsWeight;
 			float Random = UnityEngine.Random.Range(0, TotalWeight);
			
			Color txtColor = TicketsTextColor;
			// Random.Range with int bounds excludes the upper bound, so this picks any entry of
			// RewardTickets with equal chance.
			ModifyCurrencyParam reward = RewardTickets[UnityEngine.Random.Range(0, RewardTickets.Length)];
			GameObject fx = TicketsFXPrefab;
			
			//give caps
			if(Random <= CapsWeight)
			{
				txtColor = CapsTextColor;
				reward = RewardCaps[UnityEngine.Random.Range(0, RewardCaps.Length)];
				fx = CapsFXPrefab;
			}
			
			GameObject.Find("Player").BroadcastMessage("ModifyCurrency", reward);
			Rewarded = true;

			// The message credits the amount locally; after that, a server-applied reward also has
			// its balance changed by a coroutine on PlayerManager, while any other reward just
			// triggers an autosave.
			if (reward.bAppliedByUbernet)
			{
				GameObject.Find("Player").GetComponent<PlayerManager>().StartCoroutine(UberNet.ModifyVirtualCurrencyBalance(GameCurrencyComponent.GetTwoCharCode(reward.CurrencyType), reward.DeltaAmount));
			}
			else
			{
				GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
			}

			GameObject obj = NGUITools.AddChild(GameObject.Find("PANEL_DYNAMIC"), HUDTextPrefab, false);
			
			if(obj)
			{
				//hud txt
				HUDText hudText = obj.GetComponent<HUDText>();
				lastAmt = reward.DeltaAmount;
				hudText.Add("+" + lastAmt.ToString(), txtColor, FloatingTextDuration);
				if(obj.transform)
				{
					obj.transform.localScale = new Vector3(1, 1, 1);
				}
				//follow cc
				UIFollowTarget follow = obj.GetComponent<UIFollowTarget>();
				follow.target = this.transform;
				//destroy
				StartCoroutine(DestroyHUDText(obj, FloatingTextDuration));
			}
			
			//fx
			PlayFX(fx);
		}
	}
	
	//destroys hud text after duration
	private IEnumerator DestroyHUDText(GameObject go, float time)
	{
		//wait a frame for it to initialize and updates
		yield return 0;
		//disable the component so we can destroy
		go.GetComponent<UIFollowTarget>().enabled = false;
		
		//wait the duration for floating text
		yield return new WaitForSeconds(time);
		
		NGUITools.Destroy(go);
	}
	
	//called when wake up occurs. player clicked / or monkey timed out 
	private void WakeUp()
	{
		if(!Awakened)
		{
			WakeUpCue.Play();
			
			// The manager is told of the removal at wake time, before the object is actually
			// destroyed.
			BadMonkeyManager.NotifyMonkeyRemoved(this.gameObject);
			
			SleepingFX.SetActive(false);
			
			PanicFX.SetActive(true);
			PanicFX.particleSystem.Play();
			
			anim.SetBool("bPanic", true);
			
			GameObject.Find("Player").GetComponent<StatManager>().StatEvent(GameStat.EStats.BadMonkeyClicks, 1);
			
			GameObject CommandCenter = GameObject.Find("CommandCenter(Clone)");
			if(CommandCenter != null)
			{
				BroadcastMessage("SetMovementTargetPosition", CommandCenter.transform.position);
			}
			
			// This is started by name so that ReachedDestination can stop it by the same name.
			StartCoroutine("LifeTime");
			
			Awakened = true;
			
			((CapsuleCollider)gameObject.collider).radius = .1f;
		}
	}
	
	private IEnumerator LifeTime()
	{
		yield return new WaitForSeconds(10.0f);
		ReachedDestination();
	}
	
	private void ReachedDestination()
	{
		StopCoroutine("LifeTime");
		Destroy(gameObject);
	}
	
	#endregion
	
	#region FX
	//spawns an fx as a child to the parent, sets target to the fx
	private void PlayFX(GameObject effectsPrefab)
	{
		GameObject effects = (GameObject)GameObject.Instantiate(effectsPrefab, transform.position, effectsPrefab.transform.rotation);
    	GameObject fxContainer = GameObject.Find("FXContainer");
        if(fxContainer != null)
        {
    	    effects.transform.parent = fxContainer.transform;
        }
		// The particle cap equals the reward amount, so a 50-unit reward allows at most 50
		// particles.
		effects.particleSystem.maxParticles = lastAmt;
	}
	
	#endregion
}
