/*
 * Fills one reward block with the rewards whose requiredRating equals index + 1, e.g. index 0
 * selects rewards for rating 1. Each reward gets one sprite and label pair. Pairs beyond the
 * matching rewards are hidden, and rewards beyond the available pairs are not shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeRewardBlock : MonoBehaviour
{
	public UISprite[] sprites;
	public UILabel[] labels;
	
	public void Init(ChallengeManager.ChallengeData data, int index)
	{
		gameObject.SetActive(true);
		
		List<ChallengeManager.ChallengeData.ChallengeReward> rewards = data.Rewards.FindAll(r => r.requiredRating == index + 1);
		
		for (int i = 0; i < sprites.Length && i < labels.Length; i++)
		{
			if (i >= rewards.Count)
			{
				sprites[i].gameObject.SetActive(false);
				labels[i].gameObject.SetActive(false);
			}
			else
			{
				sprites[i].spriteName = rewards[i].RewardSprite;
				labels[i].text = rewards[i].RewardValueStr;
				sprites[i].gameObject.SetActive(true);
				labels[i].gameObject.SetActive(true);
			}
		}
	}
}
