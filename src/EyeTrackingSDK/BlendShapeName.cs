/*
 * Breaks a blendshape name into lower-case words, drops leading noise words and finds a side,
 * giving the keys the mapper looks up: Exact (every letter and digit after any dotted prefix),
 * Whole (the remaining words joined), and Stem with Side (Whole without its side word). Parse is
 * the only entry point. It strips the prefix, splits the name into words and trims noise. It then
 * hands the words to FindSide, which sets Stem and Side together. All work is on local state, so
 * each name is parsed on its own.
 */
using System.Collections.Generic;

namespace EyeTracking.EyeTrackingSDK;

/// <summary>
/// A blendshape name broken into its comparable parts, so that the same movement named by two different
/// conventions (<c>eyeBlinkLeft</c>, <c>Grp_Eye_Blink_L</c>) compares as equal where it should and different
/// where it must not (<c>BrowRightUp</c> against <c>BrowUpRight</c>).
/// </summary>
/// <remarks>
/// <para>By design a name yields at most three signals: the whole name with separators stripped, the same
/// name with its side recognised, and – if the name ends in exactly one side word, however glued – the body
/// on its own with the side recognised.</para>
/// </remarks>
internal sealed class BlendShapeName
{
    /// <summary>Words that say nothing about <i>what</i> a shape is.</summary>
    private static readonly HashSet<string> NoiseWords = new(StringComparer.Ordinal)
    {
        "blend", "shape", "shapes", "blendshape", "blendshapes", "bs",
        "ft", "face", "facial", "vrc", "sr", "arkit", "ue",
        "v", "mesh", "body", "head",
    };

    /// <summary>Recognised side words, and which way each points.</summary>
    private static readonly Dictionary<string, Side> SideWords = new(StringComparer.Ordinal)
    {
        ["l"] = Side.Left, ["left"] = Side.Left,
        ["r"] = Side.Right, ["right"] = Side.Right,
    };

    /// <summary>Side words recognised when glued onto the end of the name (<c>Frown_R</c>, <c>MouthLeft</c>,
    /// <c>eyeR</c>); the longer words are tried first.</summary>
    private static readonly (string Word, Side Side)[] GluedSides =
    {
        ("right", Side.Right), ("left", Side.Left), ("r", Side.Right), ("l", Side.Left),
    };

    private BlendShapeName(string exact, string whole, string stem, Side side)
    {
        Exact = exact;
        Whole = whole;
        Stem = stem;
        Side = side;
    }

    /// <summary>Canonical form of the whole name: its lower-case letters and digits only.</summary>
    public string Exact { get; }

    /// <summary>The name's words joined, with leading noise words dropped.</summary>
    public string Whole { get; }

    /// <summary>
    /// Whole without its side word, and equal to Whole when Side is Side.None; for eyeBlinkLeft,
    /// Whole is eyeblinkleft and Stem is eyeblink.
    /// </summary>
    public string Stem { get; }

    /// <summary>
    /// The side the name points to, taken from a standalone side word or, failing that, from a side
    /// glued to the end.
    /// </summary>
    public Side Side { get; }

    /// <summary>
    /// Never throws on null: a null name parses as empty, giving empty keys, which every lookup
    /// treats as no match.
    /// </summary>
    public static BlendShapeName Parse(string name)
    {
        // Exact is normalised from the name after this strip, so it keeps noise words: vrc.v_aa
        // becomes v_aa with Exact vaa, while Whole drops the noise word v and is aa.
        name = StripMeshPrefix(name ?? "");

        var words = SplitWords(name);
        // At least one word is always kept, so a name made only of noise, such as Body, still has
        // a non-empty Whole.
        while (words.Count > 1 && NoiseWords.Contains(words[0]))
            words.RemoveAt(0);
        var whole = string.Concat(words);

        var side = FindSide(words, whole, out var stem);
        return new BlendShapeName(ExpressionSlots.Normalize(name), whole, stem, side);
    }

    private static Side FindSide(List<string> words, string whole, out string stem)
    {
        // Default result: with no side found, the stem is the whole name.
        stem = whole;

        // A side word that stands on its own is a direction; two of them is ambiguous and takes
        // neither, and no other recognition is tried once a bare word was there.
        var bare = -1;
        for (var i = 0; i < words.Count; i++)
        {
            if (!SideWords.ContainsKey(words[i]))
                continue;
            if (bare >= 0) return Side.None;
            bare = i;
        }

        if (bare >= 0)
        {
            // A lone side word such as L has no body, so it gets no side and its stem stays as it
            // is.
            if (words.Count == 1) return Side.None;
            // Rebuild the stem from every other word: Brow_Right_Up gives stem browup and
            // Side.Right.
            var body = new System.Text.StringBuilder(whole.Length);
            for (var i = 0; i < words.Count; i++)
                if (i != bare) body.Append(words[i]);
            stem = body.ToString();
            return SideWords[words[bare]];
        }

        // Reached only when no standalone side word exists. The length test keeps at least one
        // character of body: EYEBLINKL is a single word ending in l, so it yields stem eyeblink
        // and Side.Left.
        foreach (var (word, side) in GluedSides)
            if (whole.Length > word.Length && whole.EndsWith(word, StringComparison.Ordinal))
            {
                stem = whole[..^word.Length];
                return side;
            }

        return Side.None;
    }

    /// <summary>Splits a name into lower-case words: runs of letters and digits, cut at separators and at
    /// letter-digit, lower-to-upper and acronym boundaries.</summary>
    private static List<string> SplitWords(string name)
    {
        var words = new List<string>();
        var current = new System.Text.StringBuilder();

        for (var i = 0; i < name.Length; i++)
        {
            var c = name[i];
            // Any character that is not a letter or digit ends the current word and is discarded.
            if (!char.IsLetterOrDigit(c))
            {
                FlushWord(words, current);
                continue;
            }

            // Never tested while current is empty, so IsWordBoundary can always read name[i - 1].
            if (current.Length > 0 && IsWordBoundary(name, i))
                FlushWord(words, current);
            current.Append(char.ToLowerInvariant(c));
        }
        // Flush the last word, which no separator ends.
        FlushWord(words, current);

        return words;
    }

    private static void FlushWord(List<string> words, System.Text.StringBuilder current)
    {
        // A word that starts with a digit is dropped.
        if (current.Length > 0 && !char.IsDigit(current[0]))
            words.Add(current.ToString());
        // Cleared even when the word was dropped, so a digit word never joins the next one.
        current.Clear();
    }

    private static bool IsWordBoundary(string name, int i)
    {
        var previous = name[i - 1];
        var current = name[i];
        var next = i + 1 < name.Length ? name[i + 1] : '\0';
        // There are three cuts: a letter meets a digit (Blink2 gives blink and 2), lower case
        // meets upper (eyeBlink), or an upper run ends where a capitalised word starts (VRCBlink
        // gives vrc and blink). Kana have no case, so they never split by case.
        return char.IsLetter(previous) != char.IsLetter(current)
            || char.IsLower(previous) && char.IsUpper(current)
            || char.IsUpper(previous) && char.IsUpper(current) && char.IsLower(next);
    }

    /// <summary>Drops a <c>mesh.</c> or <c>Node.001.</c> prefix; a <c>.</c> that opens a number or a side is left in place.</summary>
    private static string StripMeshPrefix(string name)
    {
        // Only the last dot counts: Node.001.Blink gives Blink, while Body.001 keeps its dot
        // because no letter follows it. A dotted side (Blink.L) is part of the name, so the dot
        // before it counts instead.
        var dot = name.LastIndexOf('.');
        if (dot > 0 && SideWords.ContainsKey(name[(dot + 1)..].ToLowerInvariant()))
            dot = name.LastIndexOf('.', dot - 1);
        if (dot < 0) return name;
        for (var i = dot + 1; i < name.Length; i++)
            if (char.IsLetter(name[i]))
                return name[(dot + 1)..];
        return name;
    }
}
