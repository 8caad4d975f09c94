/*
 * Builds a fixed table from normalised alternative names to ExpressionAlias entries, filled once
 * by the static constructor. The mapper looks up a parsed name's Stem here to get a sided slot,
 * and its Whole to get the unsided slot. An entry with a null unsided name therefore serves only
 * names that carry a side. An entry with a null sided name serves only whole names.
 */
using System.Collections.Generic;

namespace EyeTracking.EyeTrackingSDK;

/// <summary>
/// Alternative spellings of the movements among the expression slots of <see cref="AvatarExpressionDescriptor"/>;
/// consulted alongside the direct lookup of a name.
/// </summary>
/// <remarks>
/// <para>Any name not listed here may still be named after its own slot.</para>
/// </remarks>
internal static class ExpressionAliases
{
    /// <summary>
    /// Keyed by ExpressionSlots.Normalize of each alternative name; several keys share one
    /// ExpressionAlias.
    /// </summary>
    private static readonly Dictionary<string, ExpressionAlias> aliases = new();

    /// <summary>
    /// The key is expected to be normalised already; a null or empty key finds nothing.
    /// </summary>
    public static ExpressionAlias Find(string key)
        => !string.IsNullOrEmpty(key) && aliases.TryGetValue(key, out var alias) ? alias : null;

    private static void Add(string sided, string unsided, params string[] names)
    {
        var alias = new ExpressionAlias(sided, unsided);
        // Uses indexer assignment, so a name listed twice keeps the later entry instead of
        // throwing.
        foreach (var name in names)
            aliases[ExpressionSlots.Normalize(name)] = alias;
    }

    static ExpressionAliases()
    {
        Add("EyeBlink", "EyeClosed", "blink", "blinkboth", "eyeblink", "eyeclose", "eyeclosed",
            "eyesclose", "eyesclosed", "eyelidclose", "eyelidclosed");
        Add("EyeSquint", "EyeSquint", "eyesqueeze", "eyessqueeze", "eyessquint");
        Add("EyeWide", "EyeWide", "eyewiden", "eyeswide", "eyeswiden");

        // Sided only: Eye_Up_L has stem eyeup and Side.Left, which gives the left slot of
        // EyeLookUp, while a plain eyeup finds no unsided slot and adds nothing.
        Add("EyeLookUp", null, "eyeup");
        Add("EyeLookDown", null, "eyedown");

        Add("EyeLookIn", null, "eyein");
        Add("EyeLookOut", null, "eyeout");

        // A name with two side words, such as Eye_Left_Right, stays unsided in BlendShapeName, so
        // its whole name eyeleftright reaches this entry.
        Add(null, "EyeLookInLeft", "eyeleftright");
        Add(null, "EyeLookOutLeft", "eyeleftleft");
        Add(null, "EyeLookOutRight", "eyerightright");
        Add(null, "EyeLookInRight", "eyerightleft");

        Add("PupilDilation", "PupilDilation", "pupil", "pupils", "pupildilate", "pupilsdilate");
        Add("BrowLowerer", "BrowDown", "browlower", "browinnerdown");
        Add("BrowOuterUp", "BrowOuterUp", "browraise", "browraiser", "browsouterup");
        Add("BrowInnerUp", "BrowInnerUp", "browsinnerup");
        Add("BrowUp", "BrowUp", "browsup");
        Add("BrowDown", "BrowDown", "browsdown");
        Add("NoseSneer", "NoseSneer", "sneer", "nosewrinkle", "nosescrunch");

        // The unsided cheek puff maps to CheekPuffSuck_Pos.
        Add("CheekPuff", "CheekPuffSuck_Pos", "puff", "cheekpuff", "cheekspuff");
        Add("CheekSuck", "CheekSuck", "cheekssuck");

        Add("CheekSquint", "CheekSquint", "cheekraise", "cheekraiser", "cheekssquint");

        Add(null, "JawOpen", "jawdrop");
        Add(null, "JawBackward", "jawback");
        Add(null, "MouthClosed", "mouthclose", "mouthapeshape");
        Add("MouthSmile", "SmileSad_Pos", "smile", "mouthsmile");
        Add("MouthSad", "SmileSad_Neg", "sad", "mouthsad");
        Add("MouthFrown", "SmileFrown_Neg", "frown", "mouthfrown");
        Add("MouthFrown", null, "mouthdown");
        Add(null, "MouthX_Neg", "mouthleft");
        Add(null, "MouthX_Pos", "mouthright");
        Add("MouthUpperUp", "MouthUpperUp", "mouthupper");
        Add("MouthLowerDown", "MouthLowerDown", "mouthlower");
        Add("MouthCornerPull", null, "mouthpull");
        Add(null, "MouthRaiserUpper", "mouthshrugupper");
        Add(null, "MouthRaiserLower", "mouthshruglower");
        Add("LipPucker", "LipPucker", "pucker", "pout", "mouthpucker", "mouthpout");
        Add("LipFunnel", "LipFunnel", "funnel", "mouthfunnel");
        Add("LipSuckUpper", "LipSuckUpper", "mouthupperinside", "mouthrollupper");
        Add("LipSuckLower", "LipSuckLower", "mouthlowerinside", "mouthrolllower");
        Add("LipFunnelUpper", "LipFunnelUpper", "mouthupperoverturn");
        Add("LipFunnelLower", "LipFunnelLower", "mouthloweroverturn");
        Add(null, "TongueOut", "tonguelongstep", "tongueextend");

        // Short keys match only when the whole name reduces to exactly that word after noise words
        // are dropped: v_pp has Whole pp and reaches VisemePP.
        Add(null, "VisemeSil", "sil");
        Add(null, "VisemePP", "pp");
        Add(null, "VisemeFF", "ff");
        Add(null, "VisemeTH", "th");
        Add(null, "VisemeDD", "dd");
        Add(null, "VisemeKK", "kk");
        Add(null, "VisemeCH", "ch");
        Add(null, "VisemeSS", "ss");
        Add(null, "VisemeNN", "nn");
        Add(null, "VisemeRR", "rr");
        // Kana keys pass Normalize and SplitWords unchanged, since they are letters with no case.
        Add(null, "VisemeAA", "aa", "あ");
        Add(null, "VisemeE", "e", "え");
        Add(null, "VisemeIH", "ih", "い");
        Add(null, "VisemeOH", "oh", "お");
        Add(null, "VisemeOU", "ou", "う");
    }
}
