/*
 * Drives replay recording and playback from a single scene instance. Playback measures time from
 * BaseTime. Each Update fires the replay's next event when it is due, then fires any events queued
 * through AddAdditionalEvent, and finishes the attack once the replay has no events left.
 * StopPlaying can run partway through that work, so Update checks IsPlaying after every step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ReplayManager : MonoBehaviour
{
    public static ReplayManager instance = null;    

    public string ReplayAttackerName;
    public string ReplayAttackerClanName;
    public string ReplayDefenderName;
    public string ReplayDefenderClanName;
    public string AttackerAvatarImg;
    public string AttackerAvatarQuote;
    public string DefenderAvatarImg;
    public string DefenderAvatarQuote;
    public string AttackerClanName;
    public string DefenderClanName;
    public bool AttackerWon;
    public int TicketsWon;
    
    // these are events that are fired randomly but in the same frame as a
    // base log event. Because the base event dirties the list as it goes through
    // by calling back into the manager to remove events we can't just add
    // this ReplayEvent to the replay itself
    private List<ReplayEvent> AdditionalEvents = null;

    /// <summary>
    /// Time.timeSinceLevelLoad when recording or playback began, possibly shifted back to skip an
    /// idle lead-in.
    /// </summary>
    public float BaseTime {
        get;
        protected set;
    }

    public bool IsRecording {
        get;
        protected set;
    }

    public bool IsPlaying {
        get;
        protected set;
    }

    public Replay CurrentReplay {
        get; 
        protected set;
    }

    public DateTime ReplayTime {
        get; set;
    }

    public float TimeSinceReplayStart
    {
        get
        {
            return Time.timeSinceLevelLoad - BaseTime;
        }
    }

    void Awake() {
        ReplayManager.instance = this;        
        this.BaseTime = 0f;
        this.IsRecording = false;
    }

    public void BeginRecording() {
        this.IsRecording = true;
        this.IsPlaying = false;
        this.CurrentReplay = new Replay();
        this.BaseTime = Time.timeSinceLevelLoad;

        CurrentReplay.SerializeBaseDataOut();
    }

    public void StopRecording() {
        this.IsRecording = false;
    }

    public void BeginPlaying (Replay playThis) {
        this.AttackerWon = false;
        this.TicketsWon = -1;
        this.IsRecording = false;
        this.IsPlaying = true;
        this.CurrentReplay = playThis;
        this.CurrentReplay.StartPlaying();
        this.BaseTime = Time.timeSinceLevelLoad;
        this.AdditionalEvents = new List<ReplayEvent>();

        // Skips all but two seconds of leading silence. With the first event at 10s, BaseTime
        // becomes now minus 8, so TimeSinceReplayStart reads 8 and the event fires two seconds
        // later.
        if (this.CurrentReplay.NextEvent != null &&
            this.CurrentReplay.NextEvent.TimeToFire > 2f) {
            this.BaseTime = 2f + this.BaseTime - this.CurrentReplay.NextEvent.TimeToFire;
        }

		// add the back UI

		GameObject.Find("Player").GetComponent<UIPanelReferences>().ReplayUIPanel.Show();

	}


    public void StopPlaying() {
        this.IsPlaying = false;
        Time.timeScale = 1f;

        // AddAdditionalEvent works only between BeginPlaying and StopPlaying, while this list
        // exists.
        this.AdditionalEvents = null;
	}

    public void AddAdditionalEvent(ReplayEvent evt) {
        this.AdditionalEvents.Add(evt);
    }

    void Update () {
        if (this.IsPlaying) {
            ReplayEvent evt = this.CurrentReplay.NextEvent;

            if( evt == null ) {
                 // Calls FinishAttack each frame for as long as playback continues with no next
                 // event.
                 GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().FinishAttack(false, false);
            } else {
                if(evt.FireIfTime() == true) {
                    // The replay advances only when the event reports that it fired.
                    this.CurrentReplay.IncrementEvent();
                }
            }
			
			if( !IsPlaying ) {
				return;
			}

            int evtCount = AdditionalEvents.Count; // due to events getting added we save this first
            for (int evtIndex = 0; evtIndex < evtCount; evtIndex++) {
                AdditionalEvents[evtIndex].Fire();

				if( !IsPlaying ) { // if we've finished fire() has already been called inside it
					return;
				}
            }

            // Removing only the fired range keeps events re-queued during this pass, such as a
            // target that has not spawned yet, for the next frame.
            AdditionalEvents.RemoveRange(0, evtCount);
        }
    }

}
