/*
 * Checks a challenge's rules against game events and decides at the end of a match whether it
 * passed or failed. The constructor files each rule under the value types it reads, so an event is
 * only sent to the rules that care about it. ChallengeEventRelative and ChallengeEventAbsolute
 * push counts into those rules during play, and EvaluateEndOfMatch gives the final verdict.
 * Evaluators can be chained through inheritingEvaluator and inheritedEvaluator: a pass needs the
 * inherited evaluator to pass too, and a failure is pushed on to the inheriting one.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeEvaluator {
	
	/// <summary>
	/// Maps each value type to the rules that read it. A rule whose two value types differ appears
	/// in two lists; a rule whose types are the same appears in one list.
	/// </summary>
	private Dictionary<ChallengeRule.RuleValueTypes, List<ChallengeRule>> ValueTypeMap;
    private bool internalPassed;
    private bool internalFailed;
	
	public ChallengeEvaluator( List< ChallengeRule > rules )
	{
		currentRules = rules;
		
		ValueTypeMap = new Dictionary<ChallengeRule.RuleValueTypes, List<ChallengeRule>>();
		
		foreach( ChallengeRule rule in rules )
		{
			if (!ValueTypeMap.ContainsKey( rule.valueType1 ))
			{
				ValueTypeMap.Add( rule.valueType1, new List<ChallengeRule>() );
			}
			ValueTypeMap[rule.valueType1].Add( rule );
			
			// Without this check, a rule comparing two values of the same type would be added
			// twice to one list and would get each event twice.
			if (rule.valueType1 != rule.valueType2)
			{
				if (!ValueTypeMap.ContainsKey( rule.valueType2 ))
				{
					ValueTypeMap.Add( rule.valueType2, new List<ChallengeRule>() );
				}
				ValueTypeMap[rule.valueType2].Add( rule );
			}
			
		}
	}
	
	public List<ChallengeRule> currentRules { get; protected set; }
    public ChallengeEvaluator inheritingEvaluator { get; set; }
    public ChallengeEvaluator inheritedEvaluator { get; set; }
    public bool passed
    {
        // Passing needs this evaluator's own flag and the whole inherited chain to pass, so this
        // can read false even after EvaluateEndOfMatch set the flag.
        get { return this.internalPassed && (this.inheritedEvaluator == null || this.inheritedEvaluator.passed); }
        protected set { this.internalPassed = value; }
    }
    public bool failed
    {
        get { return this.internalFailed; }
        protected set 
        {
            this.internalFailed = value;
            if (this.inheritingEvaluator != null)
            {
                // The failure cascades down the chain, because each inheriting evaluator's setter
                // calls its own inheriting evaluator in turn.
                this.inheritingEvaluator.failed = value;
            }
        }
    }
	
	public void ChallengeEventRelative( ChallengeRule.RuleValueTypes type, string val, int delta )
	{
		// Once a result is fixed, later events are ignored so rule values stop changing.
		if (passed || failed)
		{
			return;
		}
		
		if (ValueTypeMap.ContainsKey( type ))
		{
			foreach( ChallengeRule rule in ValueTypeMap[ type ] )
			{
				if ( rule.ValueChangedRelative( type, val, delta ) == ChallengeRule.RuleResult.FAILED) {
                    this.failed = true;
				}
			}
		}
	}

	public void ChallengeEventAbsolute( ChallengeRule.RuleValueTypes type, string val, int amount )
	{
		if (passed || failed)
		{
			return;
		}
		
		if (ValueTypeMap.ContainsKey( type))
		{
			foreach( ChallengeRule rule in ValueTypeMap[type] )
			{
				if ( rule.ValueChangedAbsolute( type, val, amount ) == ChallengeRule.RuleResult.FAILED)
                {
					this.failed = true;
				}
			}
		}
	}
	
	public void EvaluateEndOfMatch()
	{
		foreach( ChallengeRule rule in currentRules )
		{
			ChallengeRule.RuleResult result = rule.Evaluate( true );
		
			// A rule still INCOMPLETE at the end counts as a failure, so a RequiredToPass rule
			// whose condition never came true fails the challenge.
			if ( result == ChallengeRule.RuleResult.FAILED ||
				 result == ChallengeRule.RuleResult.INCOMPLETE
			   )
			{
                this.failed = true;
			}
		}
		
		if (!failed)
		{
            this.passed = true;
		}
	}
}
