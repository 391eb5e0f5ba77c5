using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does what the editor's inspector does for a scene: sets a script's serialized fields, private
/// ones too, by name.
/// </summary>
internal static class Wire
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static T Set<T>(this T target, string field, object value) where T : class
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, Fields | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return target;
            }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    internal static object Get(this object target, string field)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, Fields | BindingFlags.DeclaredOnly);
            if (info != null)
                return info.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A new object under parent (or at the scene root) at a local position.</summary>
    internal static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default)
    {
        var result = new GameObject(name);
        if (parent != null)
            result.transform.SetParent(parent, false);
        result.transform.localPosition = localPosition;
        return result;
    }
}
