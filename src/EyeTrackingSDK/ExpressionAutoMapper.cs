/*
 * Plans blendshape-to-slot assignments for one descriptor and writes back only the new ones. Map
 * reads the current indices, runs Plan on the bound mesh or on every child mesh, and writes back
 * the chosen plan. Plan parses each blendshape name and lets Suggest file candidate slots into
 * five tier lists. It then feeds the tiers in order to an Assignment, which enforces the rules on
 * used shapes and mapped slots.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EyeTracking.EyeTrackingSDK;

/// <summary>
/// Points every unassigned field of an <see cref="AvatarExpressionDescriptor"/> at the blendshape it most
/// probably names, following a fixed priority over a fixed set of suggestions.
/// </summary>
/// <remarks>
/// <para>What is suggested for a name is spelled out once, in Parse and in
/// <see cref="ExpressionAliases"/>. This class knows only how strong each suggestion is: an identical
/// spelling, then the name with separators and leading noise words removed, then the same with the side
/// implied by the name, then an alias, and finally a combined slot.</para>
/// </remarks>
public static class ExpressionAutoMapper
{
    /// <summary>
    /// Must equal the number of Tier values, because each tier indexes one list in Plan.
    /// </summary>
    private const int TierCount = 5;

    /// <summary>Writes a best effort into the slots that are not yet assigned and returns how many were added.</summary>
    /// <remarks>
    /// <para>Existing assignments are never changed: the map may have been curated by hand, and where two
    /// shapes name the same slot the stronger suggestion wins, ties going to the shape earlier in the mesh.
    /// Only the indices that changed are written back.</para>
    /// <para>When the descriptor points at no mesh, every renderer of the avatar is tried and the best is bound.</para>
    /// </remarks>
    public static int Map(AvatarExpressionDescriptor descriptor)
    {
        if (descriptor == null) return 0;

        // Read once and shared by every trial plan; each Assignment clones it, so plans for
        // different meshes never see each other's additions.
        var current = ExpressionSlots.ReadIndices(descriptor);
        var renderer = ExpressionSlots.GetRenderer(descriptor);
        if (renderer != null)
        {
            var plan = Plan(current, GetBlendShapeNames(renderer));
            ExpressionSlots.WriteIndices(descriptor, current, plan.Indices);
            return plan.Added;
        }

        Assignment best = null;
        // Includes inactive renderers. A plan is kept only if it adds strictly more than the best
        // so far, so ties go to the earlier renderer and a mesh that adds nothing is never bound.
        foreach (var candidate in descriptor.GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            var plan = Plan(current, GetBlendShapeNames(candidate));
            if (plan.Added > (best?.Added ?? 0))
            {
                best = plan;
                renderer = candidate;
            }
        }
        // No renderer added anything, so the descriptor is left untouched, including its mesh
        // binding.
        if (best == null) return 0;

        // The winning mesh is bound first because the written indices refer to its blendshapes.
        ExpressionSlots.SetRenderer(descriptor, renderer);
        ExpressionSlots.WriteIndices(descriptor, current, best.Indices);
        return best.Added;
    }

    public static void ResetSlots(AvatarExpressionDescriptor descriptor)
    {
        if (descriptor == null) return;
        foreach (var slot in ExpressionSlots.All)
            slot.SetIndex(descriptor, ExpressionSlots.Unmapped);
    }

    public static void ResetMultipliers(AvatarExpressionDescriptor descriptor)
    {
        if (descriptor == null) return;
        foreach (var slot in ExpressionSlots.All)
            slot.SetMultiplier(descriptor, 1f);
    }

    private static Assignment Plan(int[] current, string[] names)
    {
        var assignment = new Assignment(current, names);
        // With no names nothing can be added, and the clone of current comes back with Added at 0.
        if (names.Length == 0) return assignment;

        var tiers = new List<Candidate>[TierCount];
        for (var i = 0; i < TierCount; i++) tiers[i] = new List<Candidate>();

        // Suggest appends in shape order, which produces the earlier-in-mesh tie rule within each
        // tier.
        for (var i = 0; i < names.Length; i++)
            Suggest(tiers, i, BlendShapeName.Parse(names[i]));

        // Stronger tiers first; within a tier, shapes earlier in the mesh first.
        foreach (var tier in tiers)
            foreach (var candidate in tier)
                assignment.TryAssign(candidate);

        return assignment;
    }

    private static void Suggest(List<Candidate>[] tiers, int shape, BlendShapeName name)
    {
        // For eyeBlinkLeft, Exact and Direct find the same slot; the second candidate is then
        // skipped because that slot is already mapped.
        Add(tiers, Tier.Exact, shape, ExpressionSlots.FindByKey(name.Exact));
        Add(tiers, Tier.Direct, shape, ExpressionSlots.FindByKey(name.Whole));

        // Only for names that carry a side.
        if (name.Side != Side.None)
        {
            Add(tiers, Tier.Sided, shape, ExpressionSlots.FindSided(name.Stem, name.Side));
            // The alias is found by the stem and asked for this side's slot: Blink_L has stem
            // blink and gives the left slot of EyeBlink.
            Add(tiers, Tier.Alias, shape, ExpressionAliases.Find(name.Stem)?.ForSide(name.Side));
        }

        // A combined slot is a fallback and steps aside when any of its sided slots is already mapped.
        var alias = ExpressionAliases.Find(name.Whole);
        // An alias without an unsided slot adds nothing for the whole name.
        if (alias?.Unsided == null) return;
        // Combined is the last tier, so when its candidates run, every sided slot this pass could
        // fill is already filled and the conflict check sees it.
        if (alias.IsCombined)
            Add(tiers, Tier.Combined, shape, alias.Unsided, alias.Conflicts);
        else
            Add(tiers, Tier.Alias, shape, alias.Unsided);
    }

    /// <param name="conflicts">Slots that must stay unassigned for this candidate to qualify; see
    /// <see cref="ExpressionAlias.Conflicts"/>.</param>
    private static void Add(List<Candidate>[] tiers, Tier tier, int shape, ExpressionSlot slot,
        ExpressionSlot[] conflicts = null)
    {
        // A null slot means the lookup failed, so no candidate is recorded.
        if (slot != null) tiers[(int)tier].Add(new Candidate(shape, slot, conflicts));
    }

    /// <returns>The blendshape names in index order; empty when the renderer has no sharedMesh.</returns>
    private static string[] GetBlendShapeNames(SkinnedMeshRenderer renderer)
    {
        var mesh = renderer != null ? renderer.sharedMesh : null;
        // A missing mesh yields no names, so Plan adds nothing and Map never binds that renderer.
        if (mesh == null) return new string[0];

        var names = new string[mesh.blendShapeCount];
        for (var i = 0; i < names.Length; i++)
            names[i] = mesh.GetBlendShapeName(i) ?? "";
        return names;
    }

    /// <summary>How directly a shape may claim a slot; the order is the assignment order itself.</summary>
    private enum Tier { Exact, Direct, Sided, Alias, Combined }

    private readonly struct Candidate
    {
        public readonly int Shape;
        public readonly ExpressionSlot Slot;
        public readonly ExpressionSlot[] Conflicts;

        public Candidate(int shape, ExpressionSlot slot, ExpressionSlot[] conflicts)
        {
            Shape = shape;
            Slot = slot;
            Conflicts = conflicts;
        }
    }

    /// <summary>
    /// The result of one planning pass.
    /// </summary>
    private sealed class Assignment
    {
        /// <summary>
        /// taken[i] becomes true once blendshape i serves some slot.
        /// </summary>
        private readonly bool[] taken;

        public Assignment(int[] current, string[] names)
        {
            Indices = (int[])current.Clone();
            taken = new bool[names.Length];
            // Shapes already used by existing indices count as taken; Unmapped values and indices
            // beyond this mesh's shape count are ignored.
            foreach (var index in Indices)
                if (index >= 0 && index < names.Length)
                    taken[index] = true;
        }

        public int[] Indices { get; }

        public int Added { get; private set; }

        /// <remarks>
        /// A candidate only touches what is still free: a given shape is never made to serve two slots, and
        /// a slot that is already mapped is never handed to another shape.
        ///
        /// <para>A candidate carrying <see cref="ExpressionAlias.Conflicts"/> also steps aside for any slot
        /// of theirs that is already mapped.</para>
        /// </remarks>
        public void TryAssign(Candidate candidate)
        {
            // The slot checks read Indices, which already holds the assignments made earlier in
            // this pass.
            if (taken[candidate.Shape] || IsMapped(candidate.Slot)) return;
            if (candidate.Conflicts != null)
                foreach (var conflict in candidate.Conflicts)
                    if (IsMapped(conflict)) return;
            // Indices is indexed by slot Id, the same order as ExpressionSlots.All.
            Indices[candidate.Slot.Id] = candidate.Shape;
            taken[candidate.Shape] = true;
            Added++;
        }

        private bool IsMapped(ExpressionSlot slot)
            => ExpressionSlots.IsMapped(Indices[slot.Id]);
    }
}
