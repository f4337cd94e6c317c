/*
 * Describes one temporary modifier: which component member it changes, by how much, for how long,
 * and how repeated modifiers stack and combine. It reads or writes itself through an
 * ISerializeContext and builds the ids used to tell modifiers apart.
 */
using System;
using UnityEngine;

//Contains a specification for tempmods
//should essentially be serializable otherwise
[Serializable]
public class TempModSpec : ISerializable {
	public string ComponentType;
	public string ComponentMember;
	public double Delta;
	public double Duration;
	public enum eStacking {
		STACK,//given the abilities stacking params, can have multiple of same added
		REPLACE,//replaces existing item
		IGNOREDUPLICATES//adding a second ability will do nothing
	};
	public eStacking StackingType;
	public enum eCompositing {
		ADDITIVE,//added to base
		MULTIPLICATIVE//used to multiply each other using a input*(1+delta) method
	};
	public eCompositing CompositeType;
	//Note:  need to alert AI to boost, since it won't follow this modifying approach to stats
	
	//auto sets the source id to be based on component type and name that the tempmod is being applied to
	public string SourceId = "auto";
	public string MessageToBroadcast;

	//standardize name tag
	public string SerializedName {
		get {
			return "Spec";
		}
	}

	public bool Serialize(ISerializeContext ctx) {
		// Every required field is still serialized after an earlier failure, because each call
		// comes before the && bSuccess; any single failure makes the result false.
		bool bSuccess = true;
		bSuccess = ctx.SerializeValue<string>("ComponentType", ref ComponentType, true) && bSuccess;
		bSuccess = ctx.SerializeValue<string>("ComponentMember", ref ComponentMember, true) && bSuccess;
		bSuccess = ctx.SerializeValue<double>("Delta", ref Delta, true) && bSuccess;
		bSuccess = ctx.SerializeValue<double>("Duration", ref Duration, true) && bSuccess;
		// Enums go through an int copy that is written back afterwards, so when reading, the
		// stored number becomes the enum value.
		int stacking = (int)StackingType;
		bSuccess = ctx.SerializeValue<int>("StackingType", ref stacking, true) && bSuccess;
		StackingType = (eStacking) stacking;
		int comptype = (int) CompositeType;
		bSuccess = ctx.SerializeValue<int>("CompositeType", ref comptype, true) && bSuccess;
		CompositeType = (eCompositing) comptype;
		// Optional, and its outcome is left out of the returned result.
		ctx.SerializeValue<string>("MessageToBroadcast", ref MessageToBroadcast, false);
		return bSuccess;
		
	}
	
	public bool SerializedDataMissingIsError {
		get { return true; }	
	}

	public bool CanSerializeOut {
		get { return true; }	
	}
	
	public override string ToString ()
	{
		return ComponentType+"."+ComponentMember +"("+StackingType+")("+CompositeType+")";
	}
	
	public string SourceSuffix {
		get {
			return ComponentType+"."+ComponentMember;
		}
	}
	/// <summary>
	/// SourceId "buff", ComponentType "Tower" and ComponentMember "Range" give "buff.Tower.Range".
	/// </summary>
	public string FullSourceId {
		get {
			return SourceId + "." + SourceSuffix;
		}
	}
	
}
