/*
 * Stand-in for MelonLoader's preferences: categories of typed entries kept in
 * UserData/MelonPreferences.cfg under the working folder, one "[Category]" section of
 * "Identifier = value" lines each. A category reads its section when it is created, so each entry
 * starts from its saved value, and SaveToFile writes the section back, keeping the others.
 */
using System.ComponentModel;
using System.Globalization;

namespace MelonLoader;

public static class MelonPreferences
{
    internal static string FilePath => Path.Combine(Environment.CurrentDirectory, "UserData", "MelonPreferences.cfg");

    public static MelonPreferences_Category CreateCategory(string identifier) => new(identifier);

    /// <summary>
    /// This stub reads only "[Section]" headers and "Identifier = value" lines, taking each value
    /// as raw text. MelonLoader keeps this file as TOML, with quoted strings and typed values. A
    /// file written by MelonLoader may therefore read back differently here.
    /// </summary>
    internal static Dictionary<string, Dictionary<string, string>> ReadFile()
    {
        var sections = new Dictionary<string, Dictionary<string, string>>();
        if (!File.Exists(FilePath))
            return sections;

        Dictionary<string, string> section = null;
        foreach (var line in File.ReadAllLines(FilePath))
        {
            if (line.StartsWith('[') && line.EndsWith(']'))
                sections[line[1..^1]] = section = new Dictionary<string, string>();
            else if (section != null && line.IndexOf(" = ", StringComparison.Ordinal) is var split and > 0)
                section[line[..split]] = line[(split + 3)..];
        }
        return sections;
    }

    internal static void WriteFile(Dictionary<string, Dictionary<string, string>> sections)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        var lines = new List<string>();
        foreach (var (name, values) in sections)
        {
            // Values are written unquoted and unescaped here, unlike MelonLoader's TOML output.
            lines.Add($"[{name}]");
            lines.AddRange(values.Select(value => $"{value.Key} = {value.Value}"));
            lines.Add("");
        }
        File.WriteAllLines(FilePath, lines);
    }
}

public sealed class MelonPreferences_Category
{
    private readonly Dictionary<string, string> saved;
    private readonly List<MelonPreferences_Entry> entries = new();

    internal MelonPreferences_Category(string identifier)
    {
        Identifier = identifier;
        saved = MelonPreferences.ReadFile().GetValueOrDefault(identifier) ?? new Dictionary<string, string>();
    }

    public string Identifier { get; }

    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value)
    {
        var entry = new MelonPreferences_Entry<T>(identifier, default_value);
        // A saved value that no longer converts to the entry's type leaves the default in place.
        if (saved.TryGetValue(identifier, out var text))
        {
            try
            {
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
            }
        }
        entries.Add(entry);
        return entry;
    }

    public void SaveToFile(bool printmsg = true)
    {
        var sections = MelonPreferences.ReadFile();
        sections[Identifier] = entries.ToDictionary(entry => entry.Identifier, entry => entry.Text);
        MelonPreferences.WriteFile(sections);
        if (printmsg)
            Console.WriteLine("[MelonLoader] Preferences saved.");
    }
}

public abstract class MelonPreferences_Entry
{
    protected MelonPreferences_Entry(string identifier) => Identifier = identifier;

    public string Identifier { get; }

    internal abstract string Text { get; }
}

public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    internal MelonPreferences_Entry(string identifier, T defaultValue) : base(identifier)
    {
        DefaultValue = defaultValue;
        Value = defaultValue;
    }

    public T Value { get; set; }
    public T DefaultValue { get; }

    internal override string Text => Convert.ToString(Value, CultureInfo.InvariantCulture);
}
