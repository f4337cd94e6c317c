/*
 * Offers a daily card gift once loading completes and paces it with a one-day task that is saved
 * with the player. When no task is pending in normal mode, the popup shows the card. It grants the
 * card only if the player holds fewer than MaxCards copies. Either way a new task is started, the
 * game is saved, and a local notification is scheduled for when the task finishes. TaskComplete
 * clears the task so the next load can offer the reward again, and TaskLoaded restores a saved
 * task.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardManager : MonoBehaviour, ISerializable, ITaskable {

	public CardInfo CardToGive;
	public int MaxCards;
	public DailyRewardUI DRUI;

    private System.DateTime tNextRewardTime;
    private CardInventory cardInv;
	/// <summary>
	/// The task length in seconds: 86400.
	/// </summary>
	private float secondsInADay = 60 * 60 * 24;
	
	private Task currentTask = null;
	public bool DebugKillTask = false;
	
	// Use this for initialization
	void Awake () {
	   cardInv = GetComponent<CardInventory>();
    }
	
	void LoadComplete()
	{
	    // Stopping first means that repeated load completions leave only one popup running. Unity
	    // can only stop a coroutine by name if it was started by name.
	    StopCoroutine("PopUpRewardImpl");
	    StartCoroutine("PopUpRewardImpl");
	}
	
	IEnumerator PopUpRewardImpl()
	{
		// The short delay gives other components time to settle after loading before the UI opens.
		yield return new WaitForSeconds(0.1f);
		if (CanShowReward())
			{
			bool bCanGive = CanGetReward();
		
			// The second argument is true when the player is at the card cap, so the popup still
			// shows but no card is given.
			DRUI.Open(CardToGive, !bCanGive);
		
			if (bCanGive)
			{
				GiveReward();
			}
		}
		// Covers the capped case, where GiveReward did not run, so the one-day wait still starts.
		if ( currentTask == null && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL )
		{
			// First time they saw it, so schedule a new task and notification.
			currentTask = new Task( secondsInADay, this );
			GetComponent<PlayerManager>().AutoSave();
			
			ScheduleNotif();
		}
		
		
	}
	
	bool CanShowReward()
	{
		// A pending task means today's reward was already shown. Tutorials also suppress the
		// popup.
		return PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && currentTask == null && !TutorialManager.instance.IsOnRails();
	}
	
	bool CanGetReward()
	{
		return (cardInv.GetCardCount(CardToGive) < MaxCards);
	}
	
	public void GiveReward()
	{
		cardInv.GiveCard(CardToGive, 1);
		GetComponent<PlayerManager>().AutoSave();
		currentTask = new Task( secondsInADay, this );
		
		ScheduleNotif();
	}
	
	void ScheduleNotif()
	{
		// Any earlier reward notification is cancelled first, so only one stays scheduled under
		// this id.
		NotificationManager.instance.CancelNotification( "DailyReward" );

		NotificationManager.NotificationData data = new NotificationManager.NotificationData();
		data.title = Localization.instance.Get("DailyRewardNotificationTitle");
		data.body = Localization.instance.Get("DailyRewardNotificationBody");
		// Requires currentTask to be set, which both callers do just before this call.
		data.fireDateUtc = currentTask.CompletesAtWhatTime;
		data.hasAction = true;
		data.id = "DailyReward";
		
		NotificationManager.instance.ScheduleNotification( data );
	}
	
	public void HideUI()
	{
        if( this.DRUI != null )
        {
		    this.DRUI.SendMessage ("CloseUI", SendMessageOptions.DontRequireReceiver);
        }
	}
	
    #region ITaskable

	public void TaskComplete( Task task )
	{
		// Clearing the task makes CanShowReward true on the next load.
		currentTask = null;
	}
	
	public void TaskLoaded( Task task )
	{
		// Outside normal mode a saved task is not adopted, so it does not gate the reward.
		if ( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL )
		{
			currentTask = task;
		}
	}

    public int SerializedReferenceId { get; set; }

	#endregion

    #region ISerializable Interface

	public void ReportPendingTasks( List<Task> tasks )
	{
		if (currentTask != null)
		{
			tasks.Add( currentTask );
		} 	
	}

	public bool Serialize (ISerializeContext ctx)
	{
		// Only the reference to the pending task is saved or restored; the task manager handles
		// the task itself.
		return Task.taskMan.SerializeTaskRef( this as ITaskable, ctx );
	}

	public string SerializedName { get { return "DailyRewardManager"; } }
	public bool SerializedDataMissingIsError { get { return true; } } 
	public bool CanSerializeOut { get { return true; } } 

    #endregion
}
