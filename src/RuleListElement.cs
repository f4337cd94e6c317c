using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the status line of one rule group and switches its complete, incomplete or fail markers as
/// the rules report results.
/// </summary>
public class RuleListElement : MonoBehaviour
{
	public UILabel text;

	public GameObject[] CompleteObjects;

	public GameObject[] IncompleteObjects;

	public UISprite failSprite;

	private List<ChallengeRule> rules;

	private List<ChallengeRule> completedRules;

	private bool bAnyFailed;

	private bool bStringRequiresUpdates;

	private int previousResult = -1;

	private PopoutButtons popoutButtons;

	private bool isShowing;

	private int evaluatorIndex;

	private void OnDestroy()
	{
		if (this.rules == null)
		{
			return;
		}
		foreach (ChallengeRule rule in this.rules)
		{
			if (rule != null)
			{
				rule.OnEvaluate -= new ChallengeRule.OnEvaluateDelegate(this.OnRuleEvaluated);
			}
		}
	}

	/// <summary>
	/// Unhooks the previous rules before taking the new ones, so a reused element never gets
	/// callbacks from an old list. newRules must hold at least one rule, since the text is built
	/// from the first one.
	/// </summary>
	public void SetRuleList(List<ChallengeRule> newRules, PopoutButtons popout, int evalIndex)
	{
		this.evaluatorIndex = evalIndex;
		this.popoutButtons = popout;
		this.previousResult = -1;
		this.bAnyFailed = false;
		if (this.rules != null)
		{
			foreach (ChallengeRule rule in this.rules)
			{
				if (rule != null)
				{
					rule.OnEvaluate -= new ChallengeRule.OnEvaluateDelegate(this.OnRuleEvaluated);
				}
			}
		}
		this.rules = new List<ChallengeRule>(newRules);
		this.completedRules = new List<ChallengeRule>();
		// The text is built before subscribing, because each Evaluate call below can fire
		// OnRuleEvaluated at once.
		this.UpdateString();
		foreach (ChallengeRule newRule in this.rules)
		{
			newRule.OnEvaluate += new ChallengeRule.OnEvaluateDelegate(this.OnRuleEvaluated);
			AttackingArmyManager armyManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
			// Each rule is evaluated right away so the markers show a state without waiting for
			// the next evaluation.
			newRule.Evaluate(armyManager.AttackTerminationInProgress);
		}
	}

	private void UpdateString()
	{
		string statusText = "STRING MISSING ";
		// A key in the challenge's own dictionary wins over global localization. If Localization
		// returns the key itself, the text keeps the "STRING MISSING " prefix plus the key.
		if (!ActiveChallengeManager.instance.CurrentChallengeData.locDict.Contains(this.rules[0].ruleStatusKey))
		{
			string localized = Localization.instance.Get(this.rules[0].ruleStatusKey);
			if (localized == this.rules[0].ruleStatusKey)
			{
				statusText += this.rules[0].ruleStatusKey;
			}
			else
			{
				statusText = localized;
			}
		}
		else
		{
			statusText = (ActiveChallengeManager.instance.CurrentChallengeData.locDict[this.rules[0].ruleStatusKey] as string);
		}
		// Only templates with current-value tokens need rebuilding on every evaluation.
		this.bStringRequiresUpdates = (statusText.Contains("%cv1") || statusText.Contains("%cv2"));
		statusText = statusText.Replace("%rv1", this.rules[0].ruleValue1);
		statusText = statusText.Replace("%rv2", this.rules[0].ruleValue2);
		statusText = statusText.Replace("%cv1", this.rules[0].currentValue1.ToString());
		statusText = statusText.Replace("%cv2", this.rules[0].currentValue2.ToString());
		this.text.text = statusText;
	}

	private void OnRuleEvaluated(ChallengeRule.RuleResult result, ChallengeRule rule)
	{
		if (this.failSprite == null)
		{
			return;
		}
		// Removing first keeps a rule that goes from SUCCEEDED to another result from staying
		// counted as complete.
		this.completedRules.Remove(rule);
		if (result == ChallengeRule.RuleResult.SUCCEEDED)
		{
			this.completedRules.Add(rule);
		}
		if (this.bStringRequiresUpdates)
		{
			this.UpdateString();
		}
		// Only a change of result moves the panel out; a repeated success can still turn on the
		// complete marker. The result is shared by all rules in the group, not kept per rule.
		if (this.previousResult == (int)result)
		{
			if (result == ChallengeRule.RuleResult.SUCCEEDED && !this.bAnyFailed && this.completedRules.Count == this.rules.Count)
			{
				this.SetComplete(true);
			}
			return;
		}
		this.previousResult = (int)result;
		this.ShowRule();
		// Once any rule has failed, the fail marker stays and later results no longer change the
		// markers.
		if (this.bAnyFailed)
		{
			return;
		}
		switch (result)
		{
		case ChallengeRule.RuleResult.FAILED:
			this.SetFail(true);
			this.bAnyFailed = true;
			break;
		case ChallengeRule.RuleResult.SUCCEEDED:
			// The group shows as complete only when every rule has succeeded. For example, 3 of 3
			// completed turns the marker on.
			if (this.completedRules.Count == this.rules.Count)
			{
				this.SetComplete(true);
			}
			break;
		case ChallengeRule.RuleResult.INCOMPLETE:
			this.SetIncomplete(true);
			break;
		}
	}

	private void DisableAllStatus()
	{
		GameObject[] completeObjects = this.CompleteObjects;
		for (int i = 0; i < completeObjects.Length; i++)
		{
			GameObject completeObject = completeObjects[i];
			completeObject.SetActive(false);
		}
		GameObject[] incompleteObjects = this.IncompleteObjects;
		for (int i = 0; i < incompleteObjects.Length; i++)
		{
			GameObject incompleteObject = incompleteObjects[i];
			incompleteObject.SetActive(false);
		}
		this.failSprite.gameObject.SetActive(false);
	}

	private void SetComplete(bool bOn)
	{
		this.DisableAllStatus();
		// evaluatorIndex picks which marker variant to show, so it must be a valid index into both
		// arrays.
		this.CompleteObjects[this.evaluatorIndex].SetActive(bOn);
	}

	private void SetIncomplete(bool bOn)
	{
		this.DisableAllStatus();
		this.IncompleteObjects[this.evaluatorIndex].SetActive(bOn);
	}

	private void SetFail(bool bOn)
	{
		this.DisableAllStatus();
		this.failSprite.gameObject.SetActive(bOn);
	}

	private void ShowRule()
	{
		// The panel slides out only when the popout is closed and no slide is already running.
		if (this.popoutButtons != null && !this.popoutButtons.bOut && !this.isShowing)
		{
			base.StartCoroutine(this.ShowRuleImpl());
		}
	}

	private System.Collections.IEnumerator ShowRuleImpl()
	{
		this.isShowing = true;
		// The panel stays out for 5 seconds, or until the popout opens, then slides back to where
		// it started.
		float stopTime = Time.timeSinceLevelLoad + 5f;
		Vector3 start = base.transform.localPosition;
		Vector3 end = start;
		end.x = start.x - 255f;
		TweenPosition.Begin(base.gameObject, 0.4f, end);
		while (Time.timeSinceLevelLoad < stopTime && !this.popoutButtons.bOut)
		{
			yield return 0;
		}
		this.isShowing = false;
		TweenPosition.Begin(base.gameObject, 0.4f, start);
	}
}
