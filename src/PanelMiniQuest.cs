/*
 * Drives the quest button on the HUD. When a quest completes, it shows the number of completed
 * quests on a badge and pulses the button. A click opens the main quest dialog, stops the pulse
 * and broadcasts "UpdateQuestPanel" so the dialog refreshes itself.
 */
using UnityEngine;

public class PanelMiniQuest : MonoBehaviour 
{

	public UISlider Slider;
	public UILabel TitleLabel;
	public UILabel SliderLabel;
	public UISlicedSprite QuestSprite;
	public GameObject NotificationObj;
	public UILabel NotificationLabel;
	
	private QuestManager QuestMan;
	private StatManager StatMan;
	private GameObject MainQuestDialog;

	public GameObject QuestCompletePrefab;
	
	GameObject goPlayer;
	
	void Awake()
	{
		this.SetManagers();
		this.MainQuestDialog = goPlayer.GetComponent < UIPanelReferences >().QuestUI;
		// Registers this object with QuestManager so that quest events can reach it.
		this.QuestMan.AddEventListener( this.gameObject );
	}
	
	void SetManagers()
	{		
		// Each manager is looked up only while still null. DisplayNotification calls this too, so
		// it works if an event arrives before Awake has filled the fields.
		if( this.goPlayer == null )
			this.goPlayer = GameObject.Find( "Player" );
		if( this.QuestMan == null )
			this.QuestMan = this.goPlayer.GetComponent < QuestManager >();
		if( this.StatMan == null )
			this.StatMan = this.goPlayer.GetComponent < StatManager >();
	}

	void OnClickQuest()
	{
		this.MainQuestDialog.SetActive( true );		
		this.StopAttention();
		MainQuestDialog.BroadcastMessage( "UpdateQuestPanel", SendMessageOptions.DontRequireReceiver);
	}

	void OnQuestCompleted( QuestManager.QuestData quest )
	{
		this.DisplayNotification();
	}
	
	void DisplayNotification()
	{
		this.SetManagers();
		int numCompleted = this.QuestMan.GetNumCompletedQuests();
		// Zero completed quests hides the badge and stops the pulse.
		if( numCompleted > 0 )
		{
			NotificationLabel.text = numCompleted.ToString();
			NotificationObj.SetActive( true );
			this.DrawAttentionTo();
		}
		else
		{
			NotificationObj.SetActive( false );
			this.StopAttention();
		}
	}
	
	UITweener DrawAttentionTo() {
		UIButtonScale btn = this.gameObject.GetComponent < UIButtonScale >();
		// The UIButtonScale is switched off so its press scaling does not fight the pulse tween.
		if( btn != null )
			btn.enabled = false;
		Vector3 scale = Vector3.one * 1.25f;
		// Ping-pongs the scale between 1 and 1.25 every 0.3 s until StopAttention replaces the
		// tween.
		TweenScale scaler = TweenScale.Begin( this.gameObject, 0.3f, scale );
		scaler.from = Vector3.one;
		scaler.style = UITweener.Style.PingPong;
		scaler.method = UITweener.Method.EaseInOut;
		return scaler;
	}

	UITweener StopAttention() {
		// Restarts the same TweenScale toward unit scale over 0.1 s, played once, which ends the
		// ping-pong.
		TweenScale scaler = TweenScale.Begin( this.gameObject, 0.1f, Vector3.one );
		scaler.style = UITweener.Style.Once;
		return scaler;		
	}
	
}
