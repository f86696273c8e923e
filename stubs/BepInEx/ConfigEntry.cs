// Stand-in for BepInEx's configuration API: one bound setting, whose value is kept within its
// acceptable values and saved to its file whenever it is set.
using System;
using System.Text;
using BepInEx.Bootstrap;

namespace BepInEx.Configuration;

// Lets ConfigFile write entries of any value type in one list.
internal interface IConfigEntry
{
    string Section { get; }
    string Key { get; }
    void WriteTo(StringBuilder text);
}

/// <summary>A setting bound in a ConfigFile.</summary>
public class ConfigEntry<T> : IConfigEntry
{
    private readonly ConfigFile file;
    private readonly T defaultValue;
    private readonly ConfigDescription description;
    private T value;

    internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
    {
        this.file = file;
        Section = section;
        Key = key;
        this.defaultValue = defaultValue;
        this.description = description;
        value = Clamp(defaultValue);
    }

    /// <summary>Section the setting is under.</summary>
    public string Section { get; }

    /// <summary>Key of the setting within its section.</summary>
    public string Key { get; }

    /// <summary>The current value; setting it keeps it within the acceptable values and saves the file.</summary>
    public T Value
    {
        get => value;
        set
        {
            this.value = Clamp(value);
            file.Save();
        }
    }

    /// <summary>Takes the value from its text in the file, without saving.</summary>
    internal void Load(string text)
    {
        // A hand-edited file can hold a value out of range, so it is clamped like a set value.
        try
        {
            value = Clamp((T)ConfigFile.FromText(text, typeof(T)));
        }
        catch (Exception e) when (e is FormatException or OverflowException)
        {
            // As BepInEx does, a value that is not of the setting's type is ignored with a warning,
            // and the default stays in force and is written back.
            Chainloader.Log.LogWarning($"Config value of setting \"{Section}.{Key}\" could not be read and is ignored: \"{text}\" ({e.Message})");
        }
    }

    void IConfigEntry.WriteTo(StringBuilder text)
    {
        if (!string.IsNullOrEmpty(description.Description))
            foreach (string line in description.Description.Replace("\r", "").Split('\n'))
                text.AppendLine("## " + line);
        text.AppendLine("# Setting type: " + typeof(T).Name);
        text.AppendLine("# Default value: " + ConfigFile.ToText(defaultValue));
        if (description.AcceptableValues != null)
            text.AppendLine("# " + description.AcceptableValues.Describe());
        text.AppendLine(Key + " = " + ConfigFile.ToText(value));
    }

    private T Clamp(T candidate)
    {
        if (description.AcceptableValues == null)
            return candidate;
        return (T)description.AcceptableValues.Clamp(candidate);
    }
}
