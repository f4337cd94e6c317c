// What Unity's serializer gives every scene or prefab script before Awake: no null strings, arrays, lists or [Serializable] objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Gives scripts built in code the empty values Unity's serializer would have given them, so they
/// find empty strings, arrays, lists and objects instead of null.
/// </summary>
public static class Inspector
{
    // Fills the serialized fields left null on every script under the object, inactive ones included.
    public static void Defaults(GameObject root)
    {
        // The true argument takes inactive children too; each script starts at depth 0.
        foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>(true))
            Fill(b, 0);
    }

    static void Fill(object target, int depth)
    {
        // Walks the script's own class and each base class up to MonoBehaviour, which reaches
        // private fields of base scripts. DeclaredOnly reads each level's fields once.
        for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Keeps the serializer's rule: a field must be public or [SerializeField], and
                // neither readonly nor [NonSerialized].
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    // When Empty has no value for the type, such as an int[,] or a component
                    // reference, the field stays null.
                    value = Empty(f.FieldType, depth);
                    if (value != null)
                        f.SetValue(target, value);
                }
                else if (depth < 7 && value is IList)
                {
                    foreach (object item in (IList)value)
                        if (item != null && IsPlainClass(item.GetType()))
                            Fill(item, depth + 1);
                }
                else if (depth < 7 && IsPlainClass(value.GetType()))
                {
                    Fill(value, depth + 1);
                }
            }
        }
    }

    // A [Serializable] class of the game's own, which Unity serializes inline.
    static bool IsPlainClass(Type t)
    {
        // Core-library types are excluded by assembly, so a [Serializable] System class is left
        // alone.
        return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(IEnumerable).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
    }

    static object Empty(Type t, int depth)
    {
        if (t == typeof(string))
            return "";
        if (t.IsArray && t.GetArrayRank() == 1)
            return Array.CreateInstance(t.GetElementType(), 0);
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            return Activator.CreateInstance(t);
        // A plain class with a parameterless constructor is created and filled in turn one level
        // deeper; any other type gets null.
        if (depth < 7 && IsPlainClass(t) && t.GetConstructor(Type.EmptyTypes) != null)
        {
            object o = Activator.CreateInstance(t);
            Fill(o, depth + 1);
            return o;
        }
        return null;
    }
}
