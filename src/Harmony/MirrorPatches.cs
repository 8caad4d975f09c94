/*
 * After a mirror writes its reflection's transforms, applies the player's blendshapes to the
 * reflection as well, so the mirrored face matches the avatar.
 */
using EyeTracking.BlendShapes;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.VRMK;
using HarmonyLib;

namespace EyeTracking.Harmony;

[HarmonyPatch(typeof(Mirror))]
internal static class MirrorPatches
{
    [HarmonyPatch(nameof(Mirror.WriteTransforms))]
    [HarmonyPostfix]
    private static void WriteTransforms(Mirror __instance)
    {
        // Apply the blendshapes to the reflection as to the player rig
        Avatar reflection = __instance.Reflection;
        if (reflection == null || !reflection.gameObject.activeSelf)
        {
            return;
        }

        // Mirrors of other rigs are skipped; only the local player's reflection is driven.
        if (__instance.rigManager == null || __instance.rigManager != BoneLib.Player.RigManager)
        {
            return;
        }

        BlendShapeApplier.ApplyBlendShapes(reflection);
    }
}
