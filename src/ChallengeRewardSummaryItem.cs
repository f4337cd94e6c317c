/*
 * Shows one challenge reward either as a sprite with a value label or, when the reward carries a
 * card, as a revealed card, with only one form active at a time.
 */
using UnityEngine;

public class ChallengeRewardSummaryItem : MonoBehaviour
{
	public UISprite rewardSprite;
	public UILabel rewardLabel;
	public GameObject rewardCard;

	public void SetReward(ChallengeManager.ChallengeData.ChallengeReward reward)
	{
		if (reward.RewardCard == null)
		{
			rewardSprite.spriteName = reward.RewardSprite;
			rewardLabel.text = reward.RewardValueStr;

			rewardSprite.gameObject.SetActive(true);
			rewardLabel.gameObject.SetActive(true);
			rewardCard.SetActive(false);
		}
		else
		{
			rewardSprite.gameObject.SetActive(false);
			rewardLabel.gameObject.SetActive(false);
			rewardCard.SetActive(true);
			// The card object gets the reward card through a SetCardRevealed message.
			rewardCard.SendMessage("SetCardRevealed", reward.RewardCard);
		}
	}
}
