/*
 * Resolves one alias entry into slots: the left and right slots of its sided movement, the slot of
 * its unsided name, and the sided slots that clash with that unsided slot. Everything is looked up
 * once in the constructor. ForSide then picks the slot for a parsed name's side, and Side.None
 * gives Unsided.
 */
using System.Collections.Generic;

namespace EyeTracking.EyeTrackingSDK;

/// <summary>
/// The consumers of one movement among the expression slots of <see cref="AvatarExpressionDescriptor"/>.
/// </summary>
internal sealed class ExpressionAlias
{
    private static readonly ExpressionSlot[] NoConflicts = new ExpressionSlot[0];

    public ExpressionAlias(string sided, string unsided)
    {
        // A null sided name normalises to empty, and FindSided returns null for an empty key, so
        // Left and Right stay null.
        var key = ExpressionSlots.Normalize(sided);
        Left = ExpressionSlots.FindSided(key, Side.Left);
        Right = ExpressionSlots.FindSided(key, Side.Right);
        Unsided = unsided != null ? ExpressionSlots.Find(unsided) : null;
        Conflicts = FindConflicts();
    }

    public ExpressionSlot Left { get; }

    public ExpressionSlot Right { get; }

    /// <summary>The slot addressed by the full name; often absent, which is not an error.</summary>
    public ExpressionSlot Unsided { get; }

    /// <summary>
    /// The sided slots sharing the movement of <see cref="Unsided"/>, other than that slot itself; empty when
    /// there is no unsided slot or no such sided slot.
    /// </summary>
    public ExpressionSlot[] Conflicts { get; }

    public bool IsCombined => Conflicts.Length > 0;

    public ExpressionSlot ForSide(Side side) => side switch
    {
        Side.Right => Right,
        Side.Left => Left,
        _ => Unsided,
    };

    private ExpressionSlot[] FindConflicts()
    {
        if (Unsided == null) return NoConflicts;
        var conflicts = new List<ExpressionSlot>();
        Add(Left);
        Add(Right);
        // Also tries the sided forms of the unsided name: CheekPuffSuck_Pos on the left is tried
        // as cheekpuffsuckposleft, then as cheekpuffsuckleftpos.
        Add(ExpressionSlots.FindSided(Unsided.Key, Side.Left));
        Add(ExpressionSlots.FindSided(Unsided.Key, Side.Right));
        return conflicts.Count > 0 ? conflicts.ToArray() : NoConflicts;

        void Add(ExpressionSlot slot)
        {
            if (slot != null && slot != Unsided && !conflicts.Contains(slot))
                conflicts.Add(slot);
        }
    }
}
