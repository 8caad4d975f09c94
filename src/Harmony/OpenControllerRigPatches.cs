/*
 * Runs after the player's controller rig updates and overwrites its eye gaze with one built from
 * the eye tracker. TryComputeGaze merges both eyes into one direction and derives a focus distance
 * as the headset's eye separation divided by a smoothed vergence. UpdateVergence keeps that
 * vergence in static state across frames. When both eyes are closed, no new gaze is computed and
 * the last one is written again. Disabling tracking clears both saved states, so the next session
 * starts fresh.
 */
using EyeTracking.Data;
using BoneLib;
using HarmonyLib;
using UnityEngine;
using UnityEngine.XR;
using Il2CppSLZ.Marrow;

namespace EyeTracking.Harmony;

[HarmonyPatch(typeof(OpenControllerRig))]
internal static class OpenControllerRigPatches
{
    // Focus distance past this flattens off into parallel rays.
    private const float MaxFocusDistance = 1000f;
    private const float MinFocusDistance = 0.1f;

    // Fallbacks for when the headset's IPD can't be read.
    private const float DefaultIpd = 0.063f;
    private const float MinIpd = 0.04f;
    private const float MaxIpd = 0.085f;

    // Openness below this counts an eye as closed.
    private const float ClosedThreshold = 0.05f;

    // Time constant of the vergence exponential smoothing, seconds.
    private const float VergenceSmoothing = 0.1f;

    /// <summary>
    /// Static, so vergence carries across frames; while hasVergence is false, the next sample is
    /// taken as it is.
    /// </summary>
    private static bool hasVergence;
    private static float vergence;

    // Last computed gaze, reused while both eyes are closed.
    private static bool hasGaze;
    private static Vector4 lastGaze;

    [HarmonyPatch(nameof(OpenControllerRig.OnEarlyUpdate))]
    [HarmonyPostfix]
    private static void OnEarlyUpdate(OpenControllerRig __instance)
    {
        // Eye tracking drives the player's rig only.
        if (!Tracking.EyeEnabled)
        {
            hasGaze = false;
            hasVergence = false;
            return;
        }

        RigManager player = Player.RigManager;
        // Rigs other than the player's are left untouched.
        if (player == null || __instance.manager != player)
        {
            return;
        }

        // Set the gaze, with nothing fresh to report the last reported gaze is reused
        if (TryComputeGaze(__instance, out Vector4 gaze))
        {
            lastGaze = gaze;
            hasGaze = true;
        }

        if (hasGaze)
        {
            __instance.eyeGaze = lastGaze;
        }
    }

    /// <summary>
    /// Gaze direction from the eye tracker, with a convergence distance from the
    /// headset's IPD and an exponentially smoothed vergence so the eyes can't jump.
    /// Returns <c>false</c> when both eyes are closed.
    /// </summary>
    private static bool TryComputeGaze(OpenControllerRig rig, out Vector4 gaze)
    {
        gaze = default;
        EyeData data = Tracking.EyeData;
        bool leftOpen = data.Left.Openness >= ClosedThreshold;
        bool rightOpen = data.Right.Openness >= ClosedThreshold;
        if (!leftOpen && !rightOpen)
        {
            return false;
        }

        float lx = data.Left.GazeX;
        float ly = data.Left.GazeY;
        float rx = data.Right.GazeX;
        float ry = data.Right.GazeY;

        // With both eyes open, nudge the persistent convergence toward the latest sample.
        // A lone eye holds vergence at its last value.
        if (leftOpen && rightOpen)
        {
            // lx - rx is positive when the eyes turn toward each other, e.g. left 0.05 and right
            // -0.05 give 0.1.
            UpdateVergence(lx - rx);
        }

        // Average with both open, otherwise offset the open eye by half the vergence.
        float mx, my;
        if (leftOpen && rightOpen)
        {
            mx = (lx + rx) * 0.5f;
            my = (ly + ry) * 0.5f;
        }
        else if (leftOpen)
        {
            // Rebuilds the midpoint from one eye, e.g. left 0.05 with vergence 0.1 gives mx 0.
            mx = lx - vergence * 0.5f;
            my = ly;
        }
        else
        {
            mx = rx + vergence * 0.5f;
            my = ry;
        }

        // Using standard vision +z forward coordinate, left-handed from the game.
        var localGaze = new Vector3(mx, my, 1f);
        // Gaze X and Y act as offsets on a plane one unit ahead, so (0, 0, 1) looks straight
        // forward.
        var direction = localGaze.normalized;

        // Focus distance from IPD / vergence, clamped to a finite range.
        float ipd = GetIpd();
        // E.g. ipd 0.063 and vergence 0.0063 give 10 m; a vergence at or below ipd / 1000 counts
        // as parallel and gives 1000 m, which also keeps the division away from zero.
        float focus = Mathf.Clamp(vergence > ipd / MaxFocusDistance ? ipd / vergence : MaxFocusDistance, MinFocusDistance, MaxFocusDistance);
        float scale = rig.vrRoot != null ? rig.vrRoot.localScale.x : 1f;
        // Focus is depth along z; multiplying by the ray's length turns it into distance along the
        // gaze, and the root's x scale follows the rig's size before the final 1000 cap.
        float convergenceDistance = Mathf.Min(focus * localGaze.magnitude * scale, MaxFocusDistance);
        gaze = new Vector4(direction.x, direction.y, direction.z, convergenceDistance);
        return true;
    }

    // Smooths the vergence exponentially, a negative sample counts as no convergence.
    private static void UpdateVergence(float sample)
    {
        sample = Mathf.Max(sample, 0f);

        if (!hasVergence)
        {
            // The first sample is taken directly, so smoothing doesn't start from 0.
            vergence = sample;
            hasVergence = true;
            return;
        }

        // Independent of frame rate, e.g. at 0.011 s per frame alpha = 1 - e^-0.11 ≈ 0.10, so
        // about a tenth of the gap closes each frame.
        float alpha = 1f - Mathf.Exp(-Time.unscaledDeltaTime / VergenceSmoothing);
        vergence = Mathf.Lerp(vergence, sample, alpha);
    }

    //  Inter-eye distance in meters (eye position distance, not inter-pupillary distance)
    private static float GetIpd()
    {
        InputDevice headset = InputDevices.GetDeviceAtXRNode(XRNode.Head);

        if (headset.isValid
            && headset.TryGetFeatureValue(CommonUsages.leftEyePosition, out Vector3 left)
            && headset.TryGetFeatureValue(CommonUsages.rightEyePosition, out Vector3 right))
        {
            float ipd = Vector3.Distance(left, right);
            // A reading outside 4 to 8.5 cm is replaced by the default.
            if (ipd >= MinIpd && ipd <= MaxIpd)
            {
                return ipd;
            }
        }

        return DefaultIpd;
    }
}
