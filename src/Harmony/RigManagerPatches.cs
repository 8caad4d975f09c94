/*
 * After the local player's rig updates, applies the blendshapes to its current avatar; other rigs,
 * and a rig without an avatar, are skipped.
 */
using EyeTracking.BlendShapes;
using Il2CppSLZ.Marrow;
using HarmonyLib;
using BoneLib;

namespace EyeTracking.Harmony;

[HarmonyPatch(typeof(RigManager))]
internal static class RigManagerPatches
{
    [HarmonyPatch(nameof(RigManager.Update))]
    [HarmonyPostfix]
    private static void Update(RigManager __instance)
    {
        var avatar = __instance.avatar;
        if (__instance != Player.RigManager || avatar == null)
        {
            return;
        }

        BlendShapeApplier.ApplyBlendShapes(avatar);
    }
}
