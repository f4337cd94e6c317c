/*
 * One row of the quest list. UpdateInfo fills in the name, description, icon, progress, reward and
 * collect button from a quest and the player's stats. The row refreshes itself on update messages
 * for its own quest and after claiming, and it reports clicks to its parents.
 */
using UnityEngine;

public class QuestListEntry : MonoBehaviour {
	public UILabel NameLabel;
	public UILabel DescLabel;
	public UISprite IconSprite;

	public GameObject CollectButton;

	public UISlider ProgressBar;
	public UILabel ProgressLabel;

	public UILabel CapsRewardLabel;
	public GameObject RewardObj;
	public UISprite RewardSprite;

	public string CardSpriteName;
	
	private StatManager StatMan;
	private QuestManager QuestMan;

	public QuestManager.QuestData Quest { get; protected set; }

	private GameObject goPlayer;
	
	void Awake()
	{
		InitManagers();
	}
	
	/// <summary>
	/// Lazy lookup, so UpdateInfo works even when it is called before Awake.
	/// </summary>
	void InitManagers()
	{
		if (goPlayer == null)
			goPlayer = GameObject.Find("Player");
		
		if (QuestMan == null)
			QuestMan = goPlayer.GetComponent<QuestManager>();
		
		if (StatMan == null)
			StatMan = goPlayer.GetComponent<StatManager>();
	}
	
	public void UpdateInfo(QuestManager.QuestData quest)
	{
		InitManagers();
		
		Quest = quest;
		
		NameLabel.text = quest.LocalizedDisplayName;
		DescLabel.text = quest.LocalizedMoreText;
		IconSprite.spriteName = quest.SpriteName;

		if(quest.CardRewards.Count > 0)
		{
			RewardSprite.spriteName = CardSpriteName; //sleeve
		}
		
		int stage = 0;	//the lowest completed stage
		// Picks the first requirement not yet met. For example, with 5 kills and 10 wins required
		// and stats of 7 and 3, stage is 1 and the row shows 3 / 10. When all requirements are
		// met, stage stays 0.
		for(int i = 0; i < quest.requirements.Count; ++i)
		{
			if( quest.requirements[i].amount > StatMan.GetStatValue(quest.requirements[i].stat))
			{
				stage = i;
				break;
			}
		}
		
		double amtRequired;
		double amtCurrent;
		if(quest.requirements.Count > 0)
		{
			amtRequired = quest.requirements[stage].amount;
			amtCurrent = StatMan.GetStatValue(quest.requirements[stage].stat);
		}
		else
		{
			// A quest without requirements shows 0 / 1 in state NONE and 1 / 1 otherwise.
			amtRequired = 1.0d;
			amtCurrent = (quest.CompletionState == QuestManager.QuestData.ECompletionState.NONE) ? 0 : 1;
		}
		
		ProgressLabel.text = amtCurrent + " / " + amtRequired;
		
		float progress = (float)(amtCurrent/amtRequired);
		// Clamped so a stat beyond the requirement still shows a full bar.
		ProgressBar.sliderValue = (progress <= 1.0f) ? progress : 1.0f;
		
		// Collecting is offered only for a complete quest, and only while the quest manager is
		// enabled.
		bool bComplete = (quest.CompletionState == QuestManager.QuestData.ECompletionState.COMPLETE && QuestMan.enabled);
		CollectButton.SetActive(bComplete);
		
		int caps = 0;
		// Only credit rewards count toward the caps figure; other currencies are ignored.
		foreach(ModifyCurrencyParam curParam in quest.Reward)
		{
			switch(curParam.CurrencyType)
			{
				case GameCurrencyComponent.CurrencyTypes.CREDITS:
					caps += curParam.DeltaAmount;
					break;
			}
		}
		
		if(quest.CardRewards.Count > 0)
		{
			CapsRewardLabel.text = string.Empty; //hides the caps
			// A single card reward replaces the sleeve with that card's image; several card
			// rewards keep the sleeve.
			if( quest.CardRewards.Count == 1)
				RewardSprite.spriteName = quest.CardRewards[0].CardImageName; //card image
		}
		else
		{
			CapsRewardLabel.text = caps.ToString();
		}
		
		switch(Quest.CompletionState)
		{
		case QuestManager.QuestData.ECompletionState.NONE:
			ProgressLabel.alpha = 1.0f;
			RewardObj.SetActive(true);
			break;
		case QuestManager.QuestData.ECompletionState.COMPLETE:
			ProgressLabel.alpha = 1.0f;
			ProgressLabel.text = Localization.instance.Get("QuestComplete");
			RewardObj.SetActive(true);
			break;
		case QuestManager.QuestData.ECompletionState.AWARDED:
			// Awarded quests dim the label and hide the reward.
			ProgressLabel.alpha = 0.5f;
			ProgressLabel.text = Localization.instance.Get("QuestComplete");
			RewardObj.SetActive(false);
			break;
		}
	}

	void OnClick()
	{
		SendMessageUpwards("QuestEntryClicked", Quest);
	}
	
	void UpdateQuests()
	{
		UpdateInfo(Quest);
	}
	
	public void OnCollectButtonPress()
	{
		QuestMan.ClaimQuest(Quest);
		UpdateInfo(Quest);
	}
	
	void OnQuestUpdated(QuestManager.QuestData quest)
	{
		if(quest == Quest)
			UpdateInfo(Quest);
	}
}
