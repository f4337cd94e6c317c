/*
 * Keeps an enum's member names, ordered by value, and the enum type itself.
 */
using UnityEngine;
using System;

public class EnumMaskAttr: PropertyAttribute
{
    public readonly string[] enumLabels;
    public readonly Type enumType;
    
    public EnumMaskAttr(Type inEnum)
    {
        enumLabels = Enum.GetNames(inEnum);
        enumType = inEnum;
    }   
}
