/*
 * Defines one challenge condition: two tracked integer values, an operator comparing or combining
 * them, and a rule type that decides what the comparison means. A value slot is driven by events
 * whose type and key string match that slot's type and ruleValue. A slot of type Number holds the
 * literal integer parsed from its ruleValue instead. CreateIntermediateValue rules compute a
 * derived number and send it back through ActiveChallengeManager as an IntermediateValue event.
 * Other rules can then pick it up under the name in intermediateName. Serialize both reads and
 * writes the fields through the same context and reparses the enums and literals.
 */
using UnityEngine;

[System.Serializable]
public class ChallengeRule : ISerializable
{
	public enum RuleType
	{
		RequiredToPass,
		FailIfTrueAtEnd,
		FailImmediatelyIfTrue,
		CreateIntermediateValue
	};
	
	public enum RuleValueTypes
	{
		SpecificCardUsedCount,
		CardRarityUsedCount,
		SpecificBuildingTypeDestroyedCount,
		BuildingDestroyedCount,
		TimeUsed,
		SpecificUnitsKilledCount,
		TotalUnitsKilledCount,
		AttackWon,
		Number,
		IntermediateValue,
		TotalCardUsedCount,
		CardCategoryUsedCount,
	};
		
	public enum RuleResult
	{
		INCOMPLETE,
		SUCCEEDED,
		FAILED
		
	};

	public enum OperatorType
	{
		EQUAL,
		NOTEQUAL,
		LESSTHAN,
		LESSEQUAL,
		GREATERTHAN,
		GREATEREQUAL,
		ADD,
		SUBTRACT,
		MULTIPLY
	};

	public RuleType ruleType = RuleType.RequiredToPass;
	public RuleValueTypes valueType1 = RuleValueTypes.SpecificCardUsedCount;
	public RuleValueTypes valueType2 = RuleValueTypes.Number;
	public OperatorType operatorType = OperatorType.EQUAL;
	/// <summary>
	/// For an event-driven slot this is the key an event must match, such as a card or unit
	/// identifier; for a Number slot it is the integer literal.
	/// </summary>
	public string ruleValue1 = string.Empty;
	public string ruleValue2 = "0";
	
	public string intermediateName = string.Empty;
	
	public string ruleStatusKey = string.Empty;
	
	public delegate void OnEvaluateDelegate ( RuleResult result, ChallengeRule rule );
	public event OnEvaluateDelegate OnEvaluate;
	
	/// <summary>
	/// Latch for FailImmediatelyIfTrue. Once it is set, the rule reports FAILED from then on, even
	/// if the condition later becomes false.
	/// </summary>
	private bool bHasCriticallyFailed = false;

	
	public int currentValue1 { get; protected set; }
	public int currentValue2 { get; protected set; }
	
	/// <summary>
	/// int.Parse throws if a Number slot's string is not a valid integer.
	/// </summary>
	public void ResetCurrentValues()
	{
		currentValue1 = 0;
		currentValue2 = 0;
		if (valueType1 == RuleValueTypes.Number)
		{
			currentValue1 = int.Parse(ruleValue1);
		}
		if (valueType2 == RuleValueTypes.Number)
		{
			currentValue2 = int.Parse(ruleValue2);
		}
	}
	
	public RuleResult ValueChangedRelative( RuleValueTypes type, string value, int delta )
	{
		bool bChanged = false;
		// Both slots can be updated by the same event when both type and key match, for example
		// when a rule compares a value with itself.
		if (type == valueType1 && ruleValue1 == value)
		{
			bChanged = true;
			currentValue1 += delta;
		}
		if (type == valueType2 && ruleValue2 == value)
		{
			bChanged = true;
			currentValue2 += delta;
		}
		
		// The intermediate value is only recomputed and broadcast when one of its inputs actually
		// changed.
		if (ruleType == RuleType.CreateIntermediateValue && bChanged)
		{
			UpdateIntermediateValue();
		}
		return Evaluate( false );
	}
	
	public RuleResult ValueChangedAbsolute( RuleValueTypes type, string value, int amount )
	{
		bool bChanged = false;
		if (type == valueType1 && ruleValue1 == value)
		{
			bChanged = true;
			// Sets the value outright, unlike the relative version, which adds delta to what the
			// slot already holds.
			currentValue1 = amount;
		}
		if (type == valueType2 && ruleValue2 == value)
		{
			bChanged = true;
			currentValue2 = amount;
		}
		
		if (ruleType == RuleType.CreateIntermediateValue && bChanged)
		{
			UpdateIntermediateValue();
		}
		return Evaluate( false );
	}
	
	private void UpdateIntermediateValue()
	{
		int newValue = 0; 
		// Comparison operators produce 1 or 0. Arithmetic operators produce the number itself: ADD
		// with values 3 and 4 sends 7, and SUBTRACT sends -1.
		switch ( operatorType )
		{
		case OperatorType.EQUAL:
			newValue = (currentValue1 == currentValue2) ? 1 : 0;
			break;
		case OperatorType.NOTEQUAL:
			newValue = (currentValue1 != currentValue2) ? 1 : 0;
			break;
		case OperatorType.LESSTHAN:
			newValue = (currentValue1 < currentValue2) ? 1 : 0;
			break;
		case OperatorType.LESSEQUAL:
			newValue = (currentValue1 <= currentValue2) ? 1 : 0;
			break;
		case OperatorType.GREATERTHAN:
			newValue = (currentValue1 > currentValue2) ? 1 : 0;
			break;
		case OperatorType.GREATEREQUAL:
			newValue = (currentValue1 >= currentValue2) ? 1 : 0;
			break;
		case OperatorType.ADD:
			newValue = currentValue1 + currentValue2;
			break;
		case OperatorType.SUBTRACT:
			newValue = currentValue1 - currentValue2;
			break;
		case OperatorType.MULTIPLY:
			newValue = currentValue1 * currentValue2;
			break;
		}
		
		
		// Re-enters the event system, so any rule listening to IntermediateValue under
		// intermediateName is updated and evaluated.
		ActiveChallengeManager.ChallengeEventAbsolute(RuleValueTypes.IntermediateValue, intermediateName, newValue);
	}
	
	private bool RuleIsTrue
	{
		get
		{
			bool bRuleIsTrue = true;
			// ADD, SUBTRACT and MULTIPLY match no case here and leave the result true.
			switch ( operatorType )
			{
			case OperatorType.EQUAL:
				bRuleIsTrue = (currentValue1 == currentValue2);
				break;
			case OperatorType.NOTEQUAL:
				bRuleIsTrue = (currentValue1 != currentValue2);
				break;
			case OperatorType.LESSTHAN:
				bRuleIsTrue = (currentValue1 < currentValue2);
				break;
			case OperatorType.LESSEQUAL:
				bRuleIsTrue = (currentValue1 <= currentValue2);
				break;
			case OperatorType.GREATERTHAN:
				bRuleIsTrue = (currentValue1 > currentValue2);
				break;
			case OperatorType.GREATEREQUAL:
				bRuleIsTrue = (currentValue1 >= currentValue2);
				break;
			}
			
			return bRuleIsTrue;
		}
	}
	
	public RuleResult Evaluate( bool bEndOfAttack )
	{
		// INCOMPLETE means no verdict yet. It stays that way for FailIfTrueAtEnd before the end,
		// and for RequiredToPass while the condition is false.
		RuleResult result = RuleResult.INCOMPLETE;
		
		bool bRuleIsTrue = RuleIsTrue; 
		
		switch ( ruleType )
		{
		// The rule that only computes a value never blocks a pass.
		case RuleType.CreateIntermediateValue:
			result = RuleResult.SUCCEEDED;
			break;
		case RuleType.FailIfTrueAtEnd:
			if (bEndOfAttack)
			{
				result = (bRuleIsTrue) ? RuleResult.FAILED : RuleResult.SUCCEEDED;
			}
			break;
		case RuleType.FailImmediatelyIfTrue:
			if (bRuleIsTrue)
			{
				bHasCriticallyFailed = true;
			}
			if (bHasCriticallyFailed)
			{
				result = RuleResult.FAILED;
			}
			else if (bEndOfAttack)
			{
				result = RuleResult.SUCCEEDED;
			}
			break;
		case RuleType.RequiredToPass:
			// This does not latch: a condition that later turns false puts the rule back to
			// INCOMPLETE.
			if (bRuleIsTrue)
			{
				result = RuleResult.SUCCEEDED;
			}
			break;
		}
		
		// Listeners are told on every evaluation, mid-match and final, including INCOMPLETE
		// results.
		if (OnEvaluate != null)
		{
			OnEvaluate( result, this );
		}
		
		return result;
	}
	
	public bool Serialize (ISerializeContext ctx)
	{
		bool success = true;
		// Enums go through the context as their names, so loading reads the strings back into
		// these locals, and they are parsed below.
		string type = ruleType.ToString();
		string vtype1 = valueType1.ToString();
		string vtype2 = valueType2.ToString();
		string optype = operatorType.ToString();
		
		// The field is still handled even if an earlier one failed, because success is combined
		// after each call rather than returning early.
		success = ctx.SerializeValue<string>("Type", ref type) && success;
		success = ctx.SerializeValue<string>("vType1", ref vtype1) && success;
		success = ctx.SerializeValue<string>("vType2", ref vtype2) && success;
		success = ctx.SerializeValue<string>("OpType", ref optype) && success;
		success = ctx.SerializeValue<string>("ruleValue1", ref ruleValue1) && success;
		success = ctx.SerializeValue<string>("ruleValue2", ref ruleValue2) && success;
		success = ctx.SerializeValue<string>("intermediateName", ref intermediateName) && success;
		success = ctx.SerializeValue<string>("ruleStatusKey", ref ruleStatusKey) && success;
		
		try
		{
			ruleType = (RuleType) System.Enum.Parse(typeof(RuleType), type);
			valueType1 = (RuleValueTypes) System.Enum.Parse(typeof(RuleValueTypes), vtype1);
			valueType2 = (RuleValueTypes) System.Enum.Parse(typeof(RuleValueTypes), vtype2);
			operatorType = (OperatorType) System.Enum.Parse(typeof(OperatorType), optype);
			// After loading, the literal slots are set from the loaded text, since there are no
			// events for them.
			if (valueType1 == RuleValueTypes.Number)
			{
				currentValue1 = int.Parse(ruleValue1);
			}
			if (valueType2 == RuleValueTypes.Number)
			{
				currentValue2 = int.Parse(ruleValue2);
			}
		}
		catch (System.Exception e)
		{
			// A bad enum name or number is logged and reported as failure instead of being thrown
			// to the caller.
			Debug.LogException(e);
			success = false;
		}
		
		return success;
	}
	
	public string SerializedName { get { return "Rule"; } }
	public bool SerializedDataMissingIsError { get { return false; } } 
	public bool CanSerializeOut { get { return true; } }
}
