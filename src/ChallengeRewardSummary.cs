/*
 * Shows the result of one challenge evaluator in one of three ways: a completed marker if it
 * passed before, a reward list if it has just passed, or an objective list if it has not passed.
 * Init picks the branch, stores the data the branch needs in fields, and then either sets up or
 * refreshes the matching FastDragList. The list then pulls its rows through the count and factory
 * callbacks. Objectives are grouped by status key in SetupRules, which must run before the
 * objective list asks for its count.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChallengeRewardSummary : MonoBehaviour
{
	private int MyRuleEvaluatorIndex;
	public FastDragList objectives;
	public FastDragList rewards;
	public UISprite completedSprite;
	public GameObject RewardPrefab;
	public GameObject ObjectivePrefab;
	IList<ChallengeManager.ChallengeData.ChallengeReward> myRewards;
	List<ChallengeRule> rules;
	Dictionary<string, List<ChallengeRule>> ruleLists;
	List<string> ruleOrder;

	public void Init(ChallengeEvaluator eval, IList<ChallengeManager.ChallengeData.ChallengeReward> rewardsForMe, bool bPreviouslyPassed, int evaluatorIndex)
	{
		MyRuleEvaluatorIndex = evaluatorIndex;

		gameObject.SetActive(true);
		completedSprite.gameObject.SetActive(false);
		rewards.gameObject.SetActive(false);
		objectives.gameObject.SetActive(false);

		if (eval.passed)
		{
			if (bPreviouslyPassed)
			{
				completedSprite.gameObject.SetActive(true);
			}
			else
			{
				rewards.gameObject.SetActive(true);
				myRewards = rewardsForMe;

				// The first call registers the count and factory callbacks. Later calls only
				// invalidate the items, so the list rebuilds its rows from the new myRewards.
				if (!rewards.InitCalled)
				{
					rewards.Init(GetMaxRewards, CreateRewardItem, null);
				}
				else
				{
					rewards.InvalidateItems(true);
				}
			}
		}
		else
		{
			// Rules with a null or empty status key are dropped and never shown as objectives.
			rules = eval.currentRules.FindAll(r => { return !string.IsNullOrEmpty(r.ruleStatusKey); });
			SetupRules();

			objectives.gameObject.SetActive(true);
			if (!objectives.InitCalled)
			{
				objectives.Init(GetMaxObjectives, CreateObjectiveItem, null);
			}
			else
			{
				objectives.InvalidateItems(true);
			}
		}
	}


	int GetMaxRewards()
	{
		return myRewards.Count;
	}


	GameObject CreateRewardItem(int index)
	{
		// The list may ask for indexes past the end. Returning null there means no row is made.
		if (index < 0 || index >= myRewards.Count)
		{
			return null;
		}


		GameObject go = NGUITools.AddChild(rewards.gameObject, RewardPrefab);
		var item = go.GetComponent<ChallengeRewardSummaryItem>();
		item.SetReward(myRewards[index]);

		return go;
	}

	int GetMaxObjectives()
	{
		return ruleOrder.Count;
	}


	GameObject CreateObjectiveItem(int index)
	{
		if (index < 0 || index >= ruleOrder.Count)
		{
			return null;
		}


		GameObject go = NGUITools.AddChild(objectives.gameObject, ObjectivePrefab);
		var item = go.GetComponent<RuleListElement>();
		// Each objective row gets every rule that shares its status key, plus the evaluator index
		// stored by Init.
		item.SetRuleList(ruleLists[ruleOrder[index]], null, MyRuleEvaluatorIndex);

		return go;
	}

	/// <summary>
	/// Groups rules by status key and keeps the order in which each key first appears. For example,
	/// rules with keys A, B, A give ruleOrder [A, B], and ruleLists[A] holds two rules.
	/// </summary>
	void SetupRules()
	{
		ruleOrder = new List<string>();
		ruleLists = new Dictionary<string, List<ChallengeRule>>();

		foreach (var rule in rules)
		{
			if (!ruleLists.ContainsKey(rule.ruleStatusKey))
			{
				ruleOrder.Add(rule.ruleStatusKey);
				ruleLists[rule.ruleStatusKey] = new List<ChallengeRule>();
			}
		
			ruleLists[rule.ruleStatusKey].Add(rule);
		}
	}
}
