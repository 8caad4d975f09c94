/*
 * Builds the list of mappable slots by reflection over AvatarExpressionDescriptor. Each public
 * Il2CppValueField<int> field becomes an ExpressionSlot, paired with a float field named the same
 * plus Multiplier when one exists. Slots are numbered in the order GetFields returns them, and
 * that Id indexes every slot index array. Lookups go through a dictionary keyed by Normalize of
 * the field name. FindSided adds a side to a key, and ReadIndices and WriteIndices move all
 * indices between the descriptor and a plain array.
 */
using System.Collections.Generic;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Fields;
using UnityEngine;

namespace EyeTracking.EyeTrackingSDK;

/// <summary>
/// One movement that can be mapped to a blendshape: an integer field of
/// <see cref="AvatarExpressionDescriptor"/> naming the blendshape of its own mesh index.
/// </summary>
public sealed class ExpressionSlot
{
    private readonly FieldInfo indexField;
    private readonly FieldInfo multiplierField;

    /// <param name="id">Position in declaration order, the index into the slot index arrays.</param>
    /// <param name="indexField">The <c>Il2CppValueField&lt;int&gt;</c>; declared name is the movement itself.</param>
    /// <param name="multiplierField">The paired <c>Il2CppValueField&lt;float&gt;</c> (<c>&lt;name&gt;Multiplier</c>), or null when there is none.</param>
    internal ExpressionSlot(int id, FieldInfo indexField, FieldInfo multiplierField)
    {
        Id = id;
        // Normalised once here, so blendshape names are compared in the same form.
        Key = ExpressionSlots.Normalize(indexField.Name);
        this.indexField = indexField;
        this.multiplierField = multiplierField;
    }

    /// <summary>Position in declaration order; doubles as the index into the slot index arrays.</summary>
    public int Id { get; }

    /// <summary>Declared name of the index field.</summary>
    public string Name => indexField.Name;

    /// <summary>Declared name of the multiplier field, or null when there is none.</summary>
    public string MultiplierName => multiplierField?.Name;

    /// <summary>Separator-less canonical spelling of the declared name, to which a blendshape name is normalised before lookup.</summary>
    internal string Key { get; }

    /// <summary>The blendshape this slot fires, or <see cref="ExpressionSlots.Unmapped"/>.</summary>
    public int GetIndex(AvatarExpressionDescriptor descriptor)
        => ((Il2CppValueField<int>)indexField.GetValue(descriptor)).Value;

    /// <summary>Sets the blendshape this slot fires; <see cref="ExpressionSlots.Unmapped"/> fires nothing.</summary>
    public void SetIndex(AvatarExpressionDescriptor descriptor, int index)
        => ((Il2CppValueField<int>)indexField.GetValue(descriptor)).Value = index;

    /// <param name="value">Scale applied to the movement.</param>
    public void SetMultiplier(AvatarExpressionDescriptor descriptor, float value)
    {
        // Slots without a multiplier field are left alone.
        if (multiplierField != null) ((Il2CppValueField<float>)multiplierField.GetValue(descriptor)).Value = value;
    }

    public override string ToString() => Name;
}

/// <summary>
/// The mappable movements of <see cref="AvatarExpressionDescriptor"/>, derived from its fields at load time.
/// </summary>
/// <remarks>
/// Nothing here names a field: the set is taken from the type itself.
/// </remarks>
public static class ExpressionSlots
{
    /// <summary>Value every slot carries when nothing is mapped; see <see cref="IsMapped"/>.</summary>
    public const int Unmapped = -1;
    public const string MultiplierSuffix = "Multiplier";

    private static readonly ExpressionSlot[] slots;
    private static readonly Dictionary<string, ExpressionSlot> byKey;

    static ExpressionSlots()
    {
        byKey = new Dictionary<string, ExpressionSlot>();
        var members = typeof(AvatarExpressionDescriptor)
            .GetFields(BindingFlags.Instance | BindingFlags.Public);

        var multipliers = new Dictionary<string, FieldInfo>();
        var indices = new List<FieldInfo>();
        foreach (var field in members)
        {
            // Only the field type decides the role; fields of any other type are not slots.
            if (field.FieldType == typeof(Il2CppValueField<int>)) indices.Add(field);
            else if (field.FieldType == typeof(Il2CppValueField<float>)) multipliers[field.Name] = field;
        }

        slots = new ExpressionSlot[indices.Count];
        for (var i = 0; i < slots.Length; i++)
        {
            // Pairs by exact declared name, so EyeBlinkLeft goes with EyeBlinkLeftMultiplier; with
            // no pair, the multiplier is null.
            multipliers.TryGetValue(indices[i].Name + MultiplierSuffix, out var multiplier);
            slots[i] = new ExpressionSlot(i, indices[i], multiplier);
            // When two field names normalise to the same key, the first keeps it; the later slot
            // is still in All but cannot be found by name.
            if (!byKey.ContainsKey(slots[i].Key))
                byKey.Add(slots[i].Key, slots[i]);
        }
    }

    /// <summary>All mappable movements, in declaration order.</summary>
    public static IReadOnlyList<ExpressionSlot> All => slots;

    /// <summary>How many movements there are; see <see cref="ExpressionSlot.Id"/>.</summary>
    public static int Count => slots.Length;

    /// <returns>True when the slot has a blendshape.</returns>
    public static bool IsMapped(int index) => index >= 0;

    /// <summary>The slot named by a blendshape or field name, by its separator-less spelling.</summary>
    public static ExpressionSlot Find(string name) => FindByKey(Normalize(name));

    internal static ExpressionSlot FindByKey(string key)
        => !string.IsNullOrEmpty(key) && byKey.TryGetValue(key, out var slot) ? slot : null;

    /// <summary>
    /// The slot a movement fires to the given side, when it has one: <c>EyeBlink</c> on <see cref="Side.Left"/>
    /// is <c>EyeBlinkLeft</c>.
    /// </summary>
    /// <remarks>
    /// <para>When no such slot exists and the key ends in <c>pos</c> or <c>neg</c>, the side is inserted
    /// ahead of that suffix.</para>
    /// </remarks>
    internal static ExpressionSlot FindSided(string key, Side side)
    {
        if (string.IsNullOrEmpty(key) || side == Side.None) return null;
        var suffix = side == Side.Left ? "left" : "right";

        // First tries the side as a suffix: eyeblink on the left becomes eyeblinkleft.
        var slot = FindByKey(key + suffix);
        // Keys of three characters or fewer stop here, which also stops key[..^3] below from
        // leaving an empty body.
        if (slot != null || key.Length <= 3) return slot;

        var tail = key[^3..];
        if (tail != "pos" && tail != "neg") return null;
        // smilesadpos on the left becomes smilesadleftpos.
        return FindByKey(key[..^3] + suffix + tail);
    }

    /// <returns>The current index of every slot, in declaration order.</returns>
    public static int[] ReadIndices(AvatarExpressionDescriptor descriptor)
    {
        // One entry per slot, indexed by Id.
        var indices = new int[slots.Length];
        for (var i = 0; i < slots.Length; i++)
            indices[i] = slots[i].GetIndex(descriptor);
        return indices;
    }

    /// <summary>Writes back only the indices that differ.</summary>
    public static void WriteIndices(AvatarExpressionDescriptor descriptor, int[] previous, int[] indices)
    {
        // Both arrays must have Count entries. Only changed slots are written, so unchanged values
        // on the descriptor are not touched.
        for (var i = 0; i < slots.Length; i++)
            if (indices[i] != previous[i])
                slots[i].SetIndex(descriptor, indices[i]);
    }

    /// <summary>The mesh the indices refer to; unset when the descriptor was authored without one.</summary>
    public static SkinnedMeshRenderer GetRenderer(AvatarExpressionDescriptor descriptor)
        => descriptor.skinnedMeshRenderer.Value;

    public static void SetRenderer(AvatarExpressionDescriptor descriptor, SkinnedMeshRenderer renderer)
        => descriptor.skinnedMeshRenderer.Value = renderer;

    /// <summary>Lower-cased alphanumerics only, so <c>eyeBlinkLeft</c>, <c>EyeBlinkLeft</c> and <c>EYE_BLINK_LEFT</c> compare equal.</summary>
    internal static string Normalize(string name)
    {
        // Null and empty both give the empty key, which FindByKey and ExpressionAliases.Find treat
        // as no match.
        if (string.IsNullOrEmpty(name)) return "";
        var builder = new System.Text.StringBuilder(name.Length);
        foreach (var c in name)
            if (char.IsLetterOrDigit(c))
                builder.Append(char.ToLowerInvariant(c));
        return builder.ToString();
    }
}
