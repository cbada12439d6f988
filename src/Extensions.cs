/*
 * Standalone static extension helpers over Unity components, enums, lists, particle systems,
 * sprites, strings and vectors. No method keeps state, so they can be called in any order.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Butcher.Core;

public static class ComponentExtensionMethods
{
    public static bool CompareTags(this Component c, string[] tags)
    {
        // Returns on the first match; an empty array gives false.
        for (int i = 0; i < tags.Length; i++)
            if (c.CompareTag(tags[i]))
                return true;
        return false;
    }

    public static EventObject Events(this Component c)
    {
        // Null when the component has no EventObject.
        return c.GetComponent<EventObject>();
    }
}

public static class EnumExt
{
    public static T[] GetValues<T>()
    {
        return GetConvertedValues<T>(typeof(T));
    }

    public static int[] GetNumbers<T>()
    {
        return GetConvertedValues<int>(typeof(T));
    }

    public static int[] GetNumbers(System.Type t)
    {
        return GetConvertedValues<int>(t);
    }

    public static T[] GetConvertedValues<T>(Type t)
    {
        // Enum.GetValues returns values sorted by magnitude. The int forms rely on unboxing each
        // boxed enum value to int, which works when the enum's underlying type is int.
        var arr = Enum.GetValues(t);
        T[] values = new T[arr.Length];
        for (int i = 0; i < values.Length; i++)
            values[i] = (T)arr.GetValue(i);
        return values;
    }
}

public static class ListExtensionMethods
{
    public delegate D ListElementComparison<T, D>(T element1, T element2);

    /// <summary>
    /// Gets index of the 'best' item based on the predicate.
    /// E.g. best by rounds done, best animation progress.
    /// </summary>
    /// <returns>The index.</returns>
    /// <param name="isElementBetter">Is element1 better than element2 (returns true)?</param>
    public static int BestIndex<T>(this List<T> list, ListElementComparison<T, bool> isElementBetter, int length = -1)
    {
        // A negative length scans the whole list; otherwise the scan stops at the smaller of
        // length and Count.
        int cnt = length < 0 ? list.Count : Math.Min(list.Count, length);

        if (cnt == 0)
            return -1;

        int bestIndex = 0;
        for (int i = 1; i < cnt; i++)
        {
            T el = list[i];
            // Only an element that beats the current best replaces it, so with a strict predicate
            // ties keep the earlier index.
            if (isElementBetter(el, list[bestIndex]))
                bestIndex = i;
        }

        return bestIndex;
    }
}

public static class ParticleSystemExt
{
    public static void SetEmissionEnabled(this ParticleSystem s, bool val)
    {
        // Module structs write through to the particle system, so setting a field on the local
        // copy takes effect.
        var em = s.emission;
        em.enabled = val;
    }

    public static void SetStartColor(this ParticleSystem s, Color c)
    {
        var a = s.main;
        a.startColor = c;
    }

    public static void SetEmissionRate(this ParticleSystem s, float r)
    {
        var em = s.emission;
        var cur = em.rateOverTime;
        cur.constantMax = r;
        // MinMaxCurve is a value type, so the changed copy must be assigned back.
        em.rateOverTime = cur;
    }

    public static float GetEmissionRate(this ParticleSystem s)
    {
        return s.emission.rateOverTime.constantMax;
    }

    public static void SetSimulationSpace(this ParticleSystem s, ParticleSystemSimulationSpace space)
    {
        var a = s.main;
        a.simulationSpace = space;
    }
}

public static class SpriteExtensionMethods
{
    public static Color32[] GetColors32(this Sprite sprite)
    {
        var full = sprite.textureRect;
        // Reads only the sprite's rectangle of its texture; rows run from bottom to top.
        var part = sprite.texture.GetPixels((int)full.x, (int)full.y, (int)full.width, (int)full.height);
        var part32 = new Color32[part.Length];
        for (int i = 0; i < part.Length; i++)
            part32[i] = part[i];
        return part32;
    }
}

public static class StringExtensionMethods
{
    public static string UnderlineToCamelCase(this string str)
    {
        // Example: "MAX__HEALTH" becomes "MaxHealth"; the empty piece between the double
        // underscore is skipped.
        var words = str.ToLower().Split(new char[] { '_' });
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < words.Length; i++)
        {
            string word = words[i];
            if (word.Length > 0)
            {
                sb.Append(char.ToUpper(word[0]));
                sb.Append(word, 1, word.Length - 1);
            }
        }
        return sb.ToString();
    }
}

public static class VectorExtensionMethods
{
    public static Vector2 Floor(this Vector2 x)
    {
        // Rounds toward negative infinity, e.g. -0.5 becomes -1; the modified copy is returned.
        x.x = Mathf.Floor(x.x);
        x.y = Mathf.Floor(x.y);
        return x;
    }

    public static Vector3 Floor(this Vector3 x)
    {
        x.x = Mathf.Floor(x.x);
        x.y = Mathf.Floor(x.y);
        x.z = Mathf.Floor(x.z);
        return x;
    }
}
