using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestManager : MonoBehaviour, ISerializable {


	[System.Serializable]
	public class QuestData : ISerializable {
		public enum ECompletionState {
			NONE,	//	Each quest starts off as being incomplete
			COMPLETE,	//	Quests are considered complete on first finish, even if the reward hasn't been claimed yet
			AWARDED		//	When claimed, the quest is considered "awarded"
		};

		public enum QuestCategory {
			BASEBUILDINGS,
			TOWERS,
			RESOURCES,
			UNITS,
			ATTACK,
			DEFENSE,
			RESEARCH,
			SOCIAL,
			SINGLEPLAYER,

			ALL,
		}

		public bool Disabled;
		public string InternalName;
		public string GoogleName;
		private string MoreText;
		public string SpriteName;
		public ModifyCurrencyParam[] Reward;
		public List<CardInfo> CardRewards;
		public QuestCategory Category;

		public string LocalizedDisplayName {
			get {
				return Localization.instance.Get("Quest" + InternalName);
			}
		}
		public string LocalizedMoreText {
			get {
				return Localization.instance.Get("Quest" + InternalName + "Desc");
			}
		}


		internal ECompletionState state;

		[System.Serializable]
		public class QuestRequirement {
			public GameStat.EStats stat;
			public double amount;
			internal bool RequirementMet;
		};
		public List<QuestRequirement> requirements;


		public ECompletionState CompletionState {
			get { return state; }
		}

		public bool Update(GameStat.EStats	stat, double inAmount) {
			if(Disabled)
				return false;
			bool allReqsMet = true;

			foreach(var r in requirements) {
				if(r.stat == stat) {
					if(r.amount <= inAmount)
						r.RequirementMet = true;
				}

				if(!r.RequirementMet)
					allReqsMet = false;
			}

			// Progress is only reported for single-requirement quests, as a percentage of that
			// requirement; e.g. 30 of 120 reports 25, and anything past the target reports 100.
			if(requirements.Count == 1 && Social.localUser.authenticated) {
				float fPercentComplete = Mathf.Min((float)(inAmount / requirements[0].amount) * 100f, 100f);
				Social.ReportProgress(InternalName, fPercentComplete, delegate(bool result) {
				});
			}

			// Only a NONE quest completes here, so a COMPLETE or AWARDED quest returns false and
			// listeners are told of completion only once.
			if(allReqsMet && state == ECompletionState.NONE) {
				CompleteQuest();

				return true;	// return true to notify listeners of complete
			}
			return false;
		}

		// Marks the quest as complete.			*** SHOULD ONLY BE CALLED FROM WITHIN QUESTMANAGER
		// Still needs to be "awarded" to complete the quest
		internal bool CompleteQuest() {
			// A disabled quest never leaves NONE, and a second call on a finished quest does
			// nothing and returns false.
			if(state == ECompletionState.NONE && !Disabled) {
				// Notify analytics.
				UberNet.PutEventExternal("CompleteAchievement."+InternalName, "Completed the quest "+InternalName);

				state = ECompletionState.COMPLETE;
				PlayHavenEventHandler.PlayHavenPlacement("achievement_unlocked");
				GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();

				//If the built-in Social stuff exists, make sure the local achievement data is synced
				if(Social.localUser.authenticated) {
					//This will handle %100 updates properly, even if the achievement is considered hidden
					Social.ReportProgress(InternalName, 100.0, delegate(bool result) {
					});
				}

				//Let Play Games keep an account of the achievement in its native app
				if(PlayGameServices.isSignedIn()) {
					PlayGameServices.unlockAchievement(GoogleName, true);
				}
				
				return true;
			}
			return false;
		}

		internal void Claim(MonoBehaviour src) {
	        // Rewards are only given from COMPLETE; moving to AWARDED afterwards means a second
	        // claim gives nothing.
	        if(state == ECompletionState.COMPLETE && !Disabled) {
				foreach(var r in Reward) {
					src.BroadcastMessage("ModifyCurrency", r);
				}
				src.BroadcastMessage("GiveCards", CardRewards);

				state = ECompletionState.AWARDED;
	        }
		}

		public bool Serialize(ISerializeContext ctx) {

			int intState = (int)state;
			// Only the completion state is saved; requirement flags are rebuilt from stats in
			// PostLoadQuests.
			bool bRet = ctx.SerializeValue<int> ("C", ref intState, true);
			if (bRet) {
				state = (ECompletionState)intState;
			}

			return bRet;
		}

		public string SerializedName {
			get { return InternalName; }
		}

		public bool SerializedDataMissingIsError {
			get { return true; }
		}

		public bool CanSerializeOut { get { return true; } }
	}

	public List<QuestData> quests;

	private List<QuestData> claimedQuests;		//	complete and rewarded
	private List<QuestData> completedQuests;	//	complete, but not yet rewarded
	private List<QuestData> incompleteQuests;
	private QuestData CurrentInspectedQuest;

	private bool bQuestListWindowIsOpen = false;
	private Vector2 questListScrollPos = new Vector2(0,0);

	public QuestData SelectedQuest { get; protected set; }

	// Stuff to notify when something complete
	private List<GameObject> QuestEventListeners;

	private bool bQuestsSubscribed = false;
	private bool bAchievementsLoaded;

	private void Awake() {
		claimedQuests = new List<QuestData>();
		completedQuests = new List<QuestData>();
		// Seeded with every quest so the lists are valid before PostLoadQuests sorts quests by
		// state.
		incompleteQuests = new List<QuestData>(quests);

		PostLoadQuests();
	}


	// This is called after a user has either given up waiting to load and decided that it's worth waiting
	// or we actually get the quest data.
	public void PostLoadQuests() {
		StatManager stats = GetComponent<StatManager>();

		// Clear all of the existing lists
		claimedQuests.Clear();
		completedQuests.Clear();
		incompleteQuests.Clear();

		foreach(var q in quests) {
			// Subscriptions are made only on the first pass; later reloads only re-sort quests
			// into the state lists.
			if(!bQuestsSubscribed) {
				foreach(var qr in q.requirements) {
					// A requirement is met once the stat reaches the amount; met requirements stop
					// listening for that stat.
					if(qr.amount > stats.GetStatValue(qr.stat)) {
						qr.RequirementMet = false;
						stats.QuestSubscribe(qr.stat, q);
					} else {
						qr.RequirementMet = true;
						stats.QuestUnsubscribe(qr.stat, q);
					}
				}
			}

			switch(q.state) {
			case QuestData.ECompletionState.NONE:
				incompleteQuests.Add(q);
				break;
			case QuestData.ECompletionState.COMPLETE:
				completedQuests.Add(q);
				break;
			case QuestData.ECompletionState.AWARDED:
				claimedQuests.Add(q);
				break;
			}

		}
		bQuestsSubscribed = true;

		// With no quests in any list, claimedQuests[0] throws.
		if(SelectedQuest == null) {
			if(completedQuests.Count > 0) SetSelectedQuest(completedQuests[0]);
			else if(incompleteQuests.Count > 0) SetSelectedQuest(incompleteQuests[0]);
			else SetSelectedQuest(claimedQuests[0]);
		}

		if(QuestEventListeners != null) {
			foreach(var obj in QuestEventListeners) {
				obj.SendMessage("OnSelectQuest", SelectedQuest, SendMessageOptions.DontRequireReceiver);
			}
		}

		// notify the miniQuest panel to update
		NotifyMiniQuestPanel();

		// update Google Play Games achievements
		StartCoroutine(UpdateAchievements());
	}

	//	Gets the completion toward the first quest requirement
	public float QuestPercentComplete(QuestData quest) {
		StatManager stats = GetComponent<StatManager>();

		// This is a 0..1 fraction of the first requirement, not a percentage; the 100 cap only
		// bounds a runaway ratio. Throws if the quest has no requirements.
		var fPercentComplete = Mathf.Min((float)( stats.GetStatValue(quest.requirements[0].stat) / quest.requirements[0].amount), 100.0f);
		return fPercentComplete;
	}

	public void UpdateQuest(QuestData quest, GameStat.EStats stat, double inAmount) {
		if(quest.Update(stat, inAmount)) { 
			incompleteQuests.Remove(quest);
			completedQuests.Add(quest);
			if(QuestEventListeners != null) {
				foreach(var obj in QuestEventListeners) {
					obj.SendMessage("OnQuestUpdated", quest, SendMessageOptions.DontRequireReceiver);
					obj.SendMessage("OnQuestCompleted", quest, SendMessageOptions.DontRequireReceiver);
				}
			}
		} else {
			if(QuestEventListeners != null) {
				foreach(var obj in QuestEventListeners) {
					obj.SendMessage("OnQuestUpdated", quest, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	void EnablePlayer(bool bEnable) {
		this.enabled = bEnable;

		if(QuestEventListeners != null) {
			foreach(var obj in QuestEventListeners) {
				obj.SendMessage("OnQuestManagerEnabled", bEnable, SendMessageOptions.DontRequireReceiver);
			}
		}

		GameObject questPanel = GetComponent<UIPanelReferences>().MiniQuestUI;
		questPanel.SetActive(bEnable);
		NotifyMiniQuestPanel();
	}

	public bool Serialize(ISerializeContext ctx) {
		bool bRetVal = true;
		foreach(QuestData quest in quests) {
			// Every quest is serialized even after one fails, and the result is false if any
			// failed.
			bRetVal = ctx.SerializeObject(quest.InternalName, quest, true) && bRetVal;
		}

		return bRetVal;
	}

	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }
	public string SerializedName { get { return "QuestManager"; } }

	/// <summary>
	/// Add an onquestupdated listener
	/// </summary>
	public void AddEventListener(GameObject obj) {
		if(QuestEventListeners == null) {
			QuestEventListeners = new List<GameObject>();
		}
		QuestEventListeners.Add(obj);
	}

	public void RemoveEventListener(GameObject obj) {
		if(QuestEventListeners == null) return;
		QuestEventListeners.Remove(obj);
	}

	public void SetSelectedQuest(QuestData quest) {
	}

	// Claims a given (completed) quest
	public bool ClaimQuest(QuestData quest) {
        if(quest.state == QuestData.ECompletionState.COMPLETE && !quest.Disabled) {
            // The quest must be in completedQuests as well as COMPLETE; otherwise nothing is
            // claimed or saved.
            if(completedQuests.Remove(quest)) {
                claimedQuests.Add(quest);
                quest.Claim(this);

				if(QuestEventListeners != null) {
					foreach(var obj in QuestEventListeners) {
						obj.SendMessage("OnQuestUpdated", quest, SendMessageOptions.DontRequireReceiver);
					}
				}

				GetComponent<PlayerManager>().AutoSave();

				NotifyMiniQuestPanel();

                return true;
            }
            print("Unknown completed quest claimed?");
        }
        // Also printed after the unknown-quest message, since both failure paths fall through to
        // here.
        print("Attempt to claim non-COMPLETE quest");

		return false;
	}

	public bool CompleteQuest(string questName)
	{
		QuestManager.QuestData data = quests.Find(q => {return q.InternalName == questName; });

        if (data != null)
        {
            if (data.CompleteQuest())
            {
                incompleteQuests.Remove(data);
                completedQuests.Add(data);
                if (QuestEventListeners != null)
                {
                    foreach (var obj in QuestEventListeners)
                    {
                        obj.SendMessage("OnQuestUpdated", data, SendMessageOptions.DontRequireReceiver);
                        obj.SendMessage("OnQuestCompleted", data, SendMessageOptions.DontRequireReceiver);
                    }
                }
                GetComponent<PlayerManager>().AutoSave();
                NotifyMiniQuestPanel();
                return true;
            }
        }
        else
        {
            print("CompleteQuest called on " + questName + ", quest not found");
        }

        return false;
	}

	// Tell the miniquestUI to update itself
	private void NotifyMiniQuestPanel() {
		GameObject questPanel = GetComponent<UIPanelReferences>().MiniQuestUI;
		questPanel.BroadcastMessage("DisplayNotification",SendMessageOptions.DontRequireReceiver);
	}

	public int GetNumCompletedQuests() {

		return completedQuests.Count;
	}

	private IEnumerator UpdateAchievements() {
		//	wait for GPG to connect before attempting to send achievements, cause it will send DefaultError() as the player gets connected
		yield return new WaitForSeconds(10.0f);
		while(!PlayGameServices.isSignedIn())
			yield return new WaitForSeconds(10.0f);

		int index = 0;
		StatManager statMan = GetComponent<StatManager>();

		//Loop over all of our quests and update the current achievement data in GPG
		//This will also update any achievements that were completed while playing as a guest
		while(PlayGameServices.isSignedIn() && index < quests.Count) {
			QuestData quest = quests[index];

			if (quest.CompletionState == QuestData.ECompletionState.COMPLETE || quest.CompletionState == QuestData.ECompletionState.AWARDED) {
				Debug.Log("Reporting GPG achievement complete: " + quest.InternalName + ", " + quest.GoogleName);
				PlayGameServices.unlockAchievement (quest.GoogleName, true);
			}

			index++;
			yield return 0;
		}
	}
}
