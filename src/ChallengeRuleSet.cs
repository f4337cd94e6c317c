/*
 * Holds one list of challenge rules, read from and written to JSON as "rules" together with an
 * "inherit" flag; LoadChallenge reads a list of these from a challenge's rule data.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

[System.Serializable]
public class ChallengeRuleSet : ISerializable {
    /// <summary>
    /// Starts empty; CreateRuleObj supplies a new ChallengeRule for each element read.
    /// </summary>
    public List<ChallengeRule> rules;
    /// <summary>
    /// Stored under the name "inherit".
    /// </summary>
    public bool inheritPreviousSet;
    public ChallengeRuleSet() {
        rules = new List<ChallengeRule>();
        inheritPreviousSet = false;
    }
    
    public bool Serialize( ISerializeContext ctx ) {
        bool success = true;
        
        IList<ChallengeRule> getRuleList = rules;
        success = ctx.SerializeObjectList< ChallengeRule >( "rules", ref getRuleList, CreateRuleObj, true ) && success;
        success = ctx.SerializeValue<bool>( "inherit", ref inheritPreviousSet, true ) && success;
        
        return success;
    }

    private ChallengeRule CreateRuleObj( int index ) {
        return new ChallengeRule();
    }
    
    public string SerializedName { get { return "RuleSet"; } }
    public bool SerializedDataMissingIsError { get { return false; } }
    public bool CanSerializeOut { get { return true; } }
}
