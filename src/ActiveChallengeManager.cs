/*
 * Tracks the rules of one challenge attack and turns game events into a star rating and rewards.
 * Init builds one evaluator per rule set and links each evaluator whose set inherits from the set
 * before it. The static event methods pass each event to every evaluator and may then end the
 * attack early. EvaluateEndOfAttack settles the evaluators when the attack stops, and
 * FinishReturnFromAttack rates the attempt, grants rewards for newly reached ratings, reports the
 * result and clears the shared state. The static methods rely on the instance that Awake sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActiveChallengeManager : MonoBehaviour {
    public static ActiveChallengeManager instance = null;

    public List<ChallengeEvaluator> ChallengeEvaluators = null;
    public ChallengeManager.ChallengeData CurrentChallengeData = null;

    /// <summary>
    /// True only after Init has supplied data and at least one evaluator, and until
    /// FinishReturnFromAttack clears them.
    /// </summary>
    public bool IsActive { get {
            return ChallengeEvaluators != null &&
                ChallengeEvaluators.Count > 0 &&
                CurrentChallengeData != null;
        } }

    private void Awake() {
        instance = this;
    }

    public void Init(List<ChallengeRuleSet> rulesets, ChallengeManager.ChallengeData data) {
        CurrentChallengeData = data;
        ChallengeEvaluators = rulesets.ConvertAll(rs => new ChallengeEvaluator(rs.rules));

        // Chain inherited challenges
        for (int i = 1; i < rulesets.Count; i++) {
            // A set marked inheritPreviousSet is linked both ways to the set before it. Index 0
            // has no predecessor, so the loop starts at 1.
            if (rulesets[i].inheritPreviousSet) {
                ChallengeEvaluators[i-1].inheritingEvaluator = ChallengeEvaluators[i];
                ChallengeEvaluators[i].inheritedEvaluator = ChallengeEvaluators[i-1];
            }
        }
    }

    public void EvaluateEndOfAttack() {
        foreach (ChallengeEvaluator e in ChallengeEvaluators)
            e.EvaluateEndOfMatch();

        // The attack counts as complete only if at least one challenge was passed
        var attackingArmy = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
        // The flag is cleared first so that any earlier value, such as one set by PostEvalChecks,
        // is replaced by this final result.
        attackingArmy.AttackData.AllCriticalBuildingsDestroyed = false;
        foreach (ChallengeEvaluator e in ChallengeEvaluators)
            if (e.passed) attackingArmy.AttackData.AllCriticalBuildingsDestroyed = true;
    }

    public int CurrentAttemptRating() {
        if (!IsActive) return 0;
        
        // Only evaluators that passed without failing count. For example, two evaluators with one
        // clean pass give 1 + (3 - 2) = 2. With three evaluators the bonus is 0, and with more
        // than three it becomes negative.
        int result = 0;
        foreach (ChallengeEvaluator e in ChallengeEvaluators)
            if (e.passed && !e.failed)
                result++;

        // Give a star should you only have two (or fewer) challenges
        result += 3 - ChallengeEvaluators.Count;

        return result;
    }

    public void FinishReturnFromAttack() {
        if (!IsActive) return;

        int result = CurrentAttemptRating();
        // Rewards are granted only when the new rating beats the saved one, but the end event is
        // sent either way.
        if (CurrentChallengeData.SaveData.rating < result)
            GiveChallengeRewards(CurrentChallengeData, result);
        
        UberNet.PutEventExternal("Challenge.End." + CurrentChallengeData.SaveData.key + "." + result);

        // Clearing both makes IsActive false, so later events and repeat calls do nothing.
        CurrentChallengeData = null;
        ChallengeEvaluators = null;
    }

    public static void ChallengeEventRelative(ChallengeRule.RuleValueTypes type, string val, int delta = 1) {
        // Events that arrive while no evaluators are set are ignored.
        if (instance.ChallengeEvaluators != null) {
            foreach (ChallengeEvaluator e in instance.ChallengeEvaluators)
                e.ChallengeEventRelative(type, val, delta);

            instance.PostEvalChecks();
        }
    }

    public static void ChallengeEventAbsolute(ChallengeRule.RuleValueTypes type, string val, int amount) {
        if (instance.ChallengeEvaluators != null) {
            foreach (ChallengeEvaluator e in instance.ChallengeEvaluators)
                e.ChallengeEventAbsolute(type, val, amount);

            instance.PostEvalChecks();
        }
    }

    private void PostEvalChecks() {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING) {
            AttackingArmyManager attackingArmy = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();

            if (attackingArmy.IsChallengeAttack() && !attackingArmy.AttackTerminationInProgress && instance.ChallengeEvaluators != null && instance.ChallengeEvaluators.Count > 0) {
                // allLive means some evaluator has not failed, and allEnded means each one has
                // passed or failed. The attack ends when all have failed, all have passed, or all
                // are decided. The flag is set in the last two cases whenever any evaluator
                // passed.
                bool allLive = false;
                bool allPassed = true;
                bool allEnded = true;
                bool anyPassed = false;
                foreach (ChallengeEvaluator e in instance.ChallengeEvaluators) {
                    if (!e.failed) allLive = true;
                    if (!e.passed) allPassed = false;
                    else anyPassed = true;
                    if (!e.passed && !e.failed) allEnded = false;
                }

                if (!allLive) {
                    attackingArmy.FinishAttack(false, false);
                } else if (allPassed) {
                    attackingArmy.AttackData.AllCriticalBuildingsDestroyed = true;
                    attackingArmy.FinishAttack(false, false);
                } else if (allEnded) {
                    if (anyPassed) {
                        attackingArmy.AttackData.AllCriticalBuildingsDestroyed = true;
                    }
                    attackingArmy.FinishAttack(false, false);
                }
            }
        }
    }

    private void GiveChallengeRewards(ChallengeManager.ChallengeData cd, int numPassed) {
        bool anyGiven = false;
        // Steps from the saved rating up to the new one, granting the rewards whose requiredRating
        // equals each next step and saving that step. For example, a saved rating of 1 and
        // numPassed of 3 grants the rewards for 2 and 3 and leaves the rating at 3.
        for (int requiredRating = cd.SaveData.rating; requiredRating < numPassed; requiredRating++) {
            foreach (ChallengeManager.ChallengeData.ChallengeReward reward in cd.Rewards)
                if (reward.requiredRating == requiredRating + 1) {
                    reward.GrantReward();
                    anyGiven = true;
                }

            cd.SaveData.rating = requiredRating + 1;
        }

        // The game saves only if a reward was granted, while the counter below is updated every
        // time.
        if (anyGiven) {
            GetComponent<PlayerManager>().AutoSave();
        }

        GetComponent<ChallengeManager>().UpdateCompletedChallengeCounter(false);
    }
}
