// Stand-in for BepInEx's configuration API: a plug-in's settings file, a text file of
// "[Section]" headers and "Key = value" lines with "#" comments, read when created and written
// back in full whenever a setting is bound or changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

/// <summary>A settings file; each setting is bound by section and key.</summary>
public class ConfigFile
{
    private readonly string path;

    // Sections in the order they were first read or bound, so a rewrite keeps the file's layout.
    private readonly List<string> sections = new();

    // Values read from the file, kept as text because their types are only known at Bind.
    private readonly List<(string Section, string Key, string Value)> saved = new();

    private readonly List<IConfigEntry> entries = new();

    /// <summary>Opens the settings file at path, reading it if it exists; it is written at the first Bind.</summary>
    public ConfigFile(string path)
    {
        this.path = path;
        if (File.Exists(path))
            Read();
    }

    /// <summary>Binds a setting described by a plain text; returns the value saved in the file, else the default.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        return Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    /// <summary>Binds a setting with a description and optional acceptable values; returns the value saved in the file, else the default.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
        int index = saved.FindIndex(s => s.Section == section && s.Key == key);
        if (index >= 0)
            entry.Load(saved[index].Value);
        if (!sections.Contains(section))
            sections.Add(section);
        entries.Add(entry);
        Save();
        return entry;
    }

    /// <summary>Writes every setting to the file, creating its folder if needed.</summary>
    internal void Save()
    {
        var text = new StringBuilder();
        foreach (string section in sections)
        {
            text.AppendLine("[" + section + "]");
            text.AppendLine();
            foreach (IConfigEntry entry in entries.Where(e => e.Section == section))
            {
                entry.WriteTo(text);
                text.AppendLine();
            }
            // Values not bound yet are written back as they were, so a setting whose plug-in part
            // did not run this time is not lost.
            foreach (var value in saved.Where(s => s.Section == section
                && !entries.Any(e => e.Section == section && e.Key == s.Key)))
            {
                text.AppendLine(value.Key + " = " + value.Value);
                text.AppendLine();
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text.ToString());
    }

    /// <summary>Turns a value into its text in the file: true/false, numbers in the invariant culture.</summary>
    internal static string ToText(object value)
    {
        // Convert would write "True"; the file uses lower case.
        if (value is bool flag)
            return flag ? "true" : "false";
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>Parses a value's text from the file as the given type.</summary>
    internal static object FromText(string text, Type type)
    {
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private void Read()
    {
        string section = "";
        foreach (string rawLine in File.ReadAllLines(path))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2);
                if (!sections.Contains(section))
                    sections.Add(section);
                continue;
            }
            int equals = line.IndexOf('=');
            if (equals < 0)
                continue;
            saved.Add((section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
        }
    }
}
