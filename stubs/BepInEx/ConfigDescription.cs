// Stand-in for BepInEx's configuration API: the description of a setting and the values it may
// take, written as comments above the setting in its file.
using System;

namespace BepInEx.Configuration;

/// <summary>Describes a setting and, optionally, limits its values.</summary>
public class ConfigDescription
{
    /// <summary>Creates a description; acceptableValues, when given, limits the setting's values.</summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    /// <summary>Text written as "## " lines above the setting.</summary>
    public string Description { get; }

    /// <summary>The values the setting may take, or null for any.</summary>
    public AcceptableValueBase AcceptableValues { get; }
}

/// <summary>A limit on a setting's values.</summary>
public abstract class AcceptableValueBase
{
    /// <summary>Returns the nearest acceptable value to value.</summary>
    public abstract object Clamp(object value);

    // The limit as shown in the comment above the setting, e.g. "Acceptable value range: From 1 to 5".
    internal abstract string Describe();
}

/// <summary>Limits a setting to the values from min to max, inclusive.</summary>
public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>Creates the range from min to max.</summary>
    public AcceptableValueRange(T min, T max)
    {
        MinValue = min;
        MaxValue = max;
    }

    /// <summary>Smallest acceptable value.</summary>
    public T MinValue { get; }

    /// <summary>Largest acceptable value.</summary>
    public T MaxValue { get; }

    /// <summary>Returns MinValue below the range, MaxValue above it, else value itself.</summary>
    public override object Clamp(object value)
    {
        if (MinValue.CompareTo(value) > 0)
            return MinValue;
        if (MaxValue.CompareTo(value) < 0)
            return MaxValue;
        return value;
    }

    internal override string Describe()
    {
        return "Acceptable value range: From " + ConfigFile.ToText(MinValue) + " to " + ConfigFile.ToText(MaxValue);
    }
}
