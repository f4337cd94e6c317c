/*
 * Fills one row of the challenge list from ChallengeManager's data for a key and keeps its expiry
 * label current. Init sets the name, description, rating stars, reward blocks for unearned
 * ratings, and difficulty pips. Update recomputes the time left every frame against
 * UberNet.UtcNow. A click before expiry starts the challenge attack through ArmyManager, with the
 * challenge UI locked while it loads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChallengeListEntry : MonoBehaviour
{
	string key;
	public UILabel nameLabel;
	public UILabel descLabel;
	public UILabel difficultyLabel;
	public List<GameObject> difficultyPips;
	public UILabel expireTimeLabel;
	public UISprite[] ratingSprites;
	public ChallengeRewardBlock[] rewardBlocks;

    int lastTime = 0;
    DateTime expireTime;

	public void Init(string myKey)
	{
		key = myKey;
		ChallengeManager.ChallengeData data = ChallengeManager.instance.GetChallengeData(key);
		nameLabel.text = data.ChallengeName;
		descLabel.text = data.ChallengeDesc;

		// Each slot shows an earned star or the rewards for a rating not yet reached; e.g. rating
		// 1 with three slots shows one star plus reward blocks for indices 1 and 2.
		for (int i = 0; i < ratingSprites.Length && i < rewardBlocks.Length; i++)
		{
			if (data.SaveData.rating > i)
			{
				ratingSprites[i].gameObject.SetActive(true);
				rewardBlocks[i].gameObject.SetActive(false);
			}
			else
			{
				ratingSprites[i].gameObject.SetActive(false);
				rewardBlocks[i].Init(data, i);
			}
		}
		
		difficultyLabel.text = Localization.instance.Get("ChallengeDifficulty" + ((int)data.Difficulty).ToString());
		
		for(int i=0; i<difficultyPips.Count; i++) {
			// Pips up to and including the difficulty index are lit, so difficulty 2 lights pips
			// 0, 1 and 2.
			if(i <= (int)data.Difficulty) difficultyPips[i].SetActive(true); else difficultyPips[i].SetActive(false);
		}

        expireTime = data.SaveData.expires;

        // Stays hidden until the first Update picks the expiry text.
        expireTimeLabel.gameObject.SetActive(false);
	}

	void OnAttemptClick(GameObject btn)
	{
        DateTime dtPos = UberNet.UtcNow;

        // Clicks after expiry do nothing.
        if ((expireTime - dtPos).TotalSeconds >= 0)
        {
		    StartCoroutine(LoadChallenge());
        }
	}

	IEnumerator LoadChallenge()
	{
        UberNet.BoolWrapper success = new UberNet.BoolWrapper();
		SendMessageUpwards("LockChallengeUI", true);
        yield return StartCoroutine( GameObject.Find("Player").GetComponent<ArmyManager>().AttackChallengeBaseImpl(ChallengeManager.instance.GetChallengeData(key), key, success) );
		// The UI is unlocked either way; only success also closes the panel, and failure is
		// reported with the challenge key.
		if(!success.val)
        {
            SendMessageUpwards("LockChallengeUI", false);
            //also log this error
            UberNet.PutEventExternal("AttackError.ChallengeFail." + key, string.Empty, null);
        }
        else
        {
            SendMessageUpwards("LockChallengeUI", false);
            SendMessageUpwards("OnClose");
        }
	}

    void Update()
    {
        DateTime dtPos = UberNet.UtcNow;

        TimeSpan timeDiff = expireTime - dtPos;

        if (timeDiff.TotalSeconds <= 0)
        {
            expireTimeLabel.text = Localization.instance.Get("EXPIRED");
            expireTimeLabel.gameObject.SetActive(true);
        }
        else if (timeDiff.TotalDays > 14)
        {
            expireTimeLabel.gameObject.SetActive(false);
        }
        else
        {
            expireTimeLabel.text = UITools.GetTimeLeftTwoUnitString(Mathf.FloorToInt((float)timeDiff.TotalSeconds));
            expireTimeLabel.gameObject.SetActive(true);
        }
    }
}
