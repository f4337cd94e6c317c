/*
 * A clickable drop that pays its ticket amount when clicked and then disappears, or vanishes
 * unclaimed after five seconds. Init must be called to set the amount and start the timeout. A
 * click spawns a floating +amount label that tracks a particle effect, credits the amount
 * according to the game mode, and then destroys the drop.
 */
using UnityEngine;

public class TicketDropRewards : MonoBehaviour
{
	public GameObject effectPrefab;
	
	public GameObject HUDTextPrefab;
	public float FloatingTextDuration = .75f;
	
	private int TicketValue;
	
	private bool bAwarded;
	
	public Color TicketsTextColor;
	
	public void Init(int amount)
	{
		TicketValue = amount;
		bAwarded = false;
		// Until Init runs, TicketValue is 0 and no timeout is scheduled.
		Invoke("Timeout", 5.0f);
	}
	
	private void OnClick()
	{
		if(bAwarded)
		{
			return;
		}
		
		GameObject obj = NGUITools.AddChild(GameObject.Find("PANEL_DYNAMIC"), HUDTextPrefab, false);
		
		if(obj)
		{
			//hud txt
			HUDText hudText = obj.GetComponent<HUDText>();
			
			hudText.Add("+" + TicketValue.ToString(), TicketsTextColor, FloatingTextDuration);
			if(obj.transform)
			{
				obj.transform.localScale = new Vector3(1, 1, 1);
			}
			UIFollowTarget follow = obj.GetComponent<UIFollowTarget>();
			// The label follows the spawned effect rather than the drop, so it outlives the drop,
			// which is destroyed at the end of this click; DelayedDestroyObject removes the label
			// after FloatingTextDuration.
			follow.target = PlayFX(effectPrefab);
			DelayedDestroyObject delayedDestroy = obj.AddComponent<DelayedDestroyObject>();
			delayedDestroy.SetDuration(FloatingTextDuration);
		}
	
		
		// Defending mode credits the tickets to NPCDefensePlayer, and normal mode adds WOOD
		// currency and autosaves; any other mode credits nothing but still removes the drop.
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
		{
			GameObject.Find("NPCDefenseData").GetComponent<NPCDefensePlayer>().EarnDefenseTickets(TicketValue);
		}
		else if( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			ModifyCurrencyParam defaultReward = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, TicketValue, "TicketDrop");
        	GameObject.Find("Player").BroadcastMessage("ModifyCurrency", defaultReward);
			
			GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
		}

		gameObject.SetActive(false);
		Destroy(gameObject);
	}
	
	//spawns an fx as a child to the parent, sets target to the fx
	private Transform PlayFX(GameObject effectsPrefab)
	{
		GameObject effects = (GameObject)GameObject.Instantiate(effectsPrefab, transform.position, effectsPrefab.transform.rotation);
    	GameObject fxContainer = GameObject.Find("FXContainer");
        if(fxContainer != null)
        {
    	    effects.transform.parent = fxContainer.transform;
        }
		
		effects.particleSystem.maxParticles = TicketValue;
		
		return effects.transform;
	}
	
	private void Timeout()
	{
		if(!bAwarded)
		{
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
}
