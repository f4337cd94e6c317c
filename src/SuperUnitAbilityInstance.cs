/*
 * Holds one unit's state for one ability: the spec it uses and its level. When reading, the spec
 * is found by name through SpecObject, so SpecObject must be set before Serialize runs, as
 * SuperUnit.CreateAbilityObj does. The file also holds the serializable spec types that tie an
 * ability prefab to its icon and to its localized text keys.
 */
using UnityEngine;

public class SuperUnitAbilityInstance : ISerializable
{
    /// <summary>
    /// Valid levels are 0 through MAX_LEVEL - 1.
    /// </summary>
    public const int MAX_LEVEL = 10;

    int internalLevel = 0;

    public ISuperUnitAbilitySpecContainer SpecObject { get; set; }
    public SuperUnitAbilitySpec Spec { get; set; }

    public int Level { get { return internalLevel; } }

    public void IncrementLevel( )
    {
        internalLevel++;
    }

    /// <summary>
    /// Values outside 0 to 9 are ignored silently, and the old level is kept.
    /// </summary>
    public void SetLevel( int newLevel )
    {
        if( newLevel >= 0 && newLevel < MAX_LEVEL )
        {
            internalLevel = newLevel;
        }
    }

	#region ISerializable implementation
	public bool Serialize( ISerializeContext ctx )
	{
		bool success = true;
		// On read, a missing name or an unknown spec makes the result false, but Level is still
		// read afterwards.
		if( ctx.SerializeMode == ESerializeMode.IN )
		{
			string name = string.Empty;
			success = ctx.SerializeValue<string>( "SpecName", ref name, true ) && success;
			if( success )
			{
				Spec = SpecObject.GetSpec( name );
                if( Spec == null )
                {
                    Debug.LogWarning( "Missing ability spec " + name );
                    success = false;
                }
			}
		}
		else
		{
			string name = Spec.name;
			success = ctx.SerializeValue<string>( "SpecName", ref name, true ) && success;
		}

        success = ctx.SerializeValue<int>( "Level", ref internalLevel, true ) && success;

		return success;
	}

	public string SerializedName
	{
		get {
			// Throws if Spec has not been set.
			return Spec.name;
		}
	}

	public bool SerializedDataMissingIsError
	{
		get { return true; }
	}

	public bool CanSerializeOut
	{
		get { return true; }
	}
	#endregion
}

[System.Serializable]
public class ComponentTypeReference
{
	public string ScriptName;
}

[System.Serializable]
public class SuperUnitAbilitySpec
{
	public string IconSpriteName;
	public SuperUnitAbilityComponentBase AbilityPrefab;
	/// <summary>
	/// Default icon tint, used unless the spec sets its own.
	/// </summary>
	public Color32 IconSpriteColor = new Color32( 225, 178, 75, 255 );

	/// <summary>
	/// Taken from the prefab object's name. The localization keys are built from it, for example
	/// "SuperAbility" + name + "Name".
	/// </summary>
	public string name
	{
		get
		{
			//we can assume every ability prefab has the same name as its script
			return AbilityPrefab.name;
		}
	}

	public string DisplayName
	{
		get
		{
			return Localization.instance.Get( "SuperAbility" + name + "Name" );
		}
	}

	public string Description
	{
		get
		{
			return Localization.instance.Get( "SuperAbility" + name + "Description" );
		}
	}

	public string StatString
	{
		get
		{
			return Localization.instance.Get( "SuperAbility" + name + "StatString" );
		}
	}
}
