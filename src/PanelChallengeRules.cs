using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Rule list shown during a challenge attack: one RuleListElement per status key of each
/// evaluator, grouped the way ChallengeRewardSummary groups its objectives.
/// </summary>
public class PanelChallengeRules : MonoBehaviour
{
    public UIGrid RuleGrid;
    public GameObject RuleListElementPrefab;
    /// <summary>
    /// Popout holding the list; while it is closed, a rule whose result changes slides out.
    /// </summary>
    public PopoutButtons Popout;

    private List<GameObject> elements = new List<GameObject>();

    /// <summary>
    /// Rebuilds the list from the active challenge's evaluators; rules without a status key are
    /// not shown.
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);
        ClearElements();

        List<ChallengeEvaluator> evaluators = ActiveChallengeManager.instance.ChallengeEvaluators;
        for (int i = 0; i < evaluators.Count; i++)
        {
            List<string> ruleOrder = new List<string>();
            Dictionary<string, List<ChallengeRule>> ruleLists = new Dictionary<string, List<ChallengeRule>>();
            foreach (ChallengeRule rule in evaluators[i].currentRules)
            {
                if (string.IsNullOrEmpty(rule.ruleStatusKey))
                {
                    continue;
                }
                if (!ruleLists.ContainsKey(rule.ruleStatusKey))
                {
                    ruleOrder.Add(rule.ruleStatusKey);
                    ruleLists[rule.ruleStatusKey] = new List<ChallengeRule>();
                }
                ruleLists[rule.ruleStatusKey].Add(rule);
            }

            // The evaluator index picks the element's marker variant.
            foreach (string key in ruleOrder)
            {
                GameObject go = NGUITools.AddChild(RuleGrid.gameObject, RuleListElementPrefab);
                go.GetComponent<RuleListElement>().SetRuleList(ruleLists[key], Popout, i);
                elements.Add(go);
            }
        }
        RuleGrid.Reposition();
    }

    public void Close()
    {
        ClearElements();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroying an element unhooks it from its rules (RuleListElement.OnDestroy).
    /// </summary>
    private void ClearElements()
    {
        foreach (GameObject go in elements)
        {
            NGUITools.Destroy(go);
        }
        elements.Clear();
    }
}
