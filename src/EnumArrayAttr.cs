/*
 * Holds the given enum's member names, ordered by value, as labels.
 */
using UnityEngine;
using System;

public class EnumArrayAttr: PropertyAttribute
{
    public readonly string[] enumLabels;
    
    public EnumArrayAttr(Type inEnum)
    {
        enumLabels = Enum.GetNames(inEnum);
    }   
}
