/*
 * Turns tracked gaze into per-eye screen centers and ring radii for foveated rendering. The
 * constructor installs the native hooks and records whether they are available. Update caches one
 * gaze ray per eye each frame. The hook code calls TryProject with the current camera and XR pass
 * and uses ApplyRadii to override the game's radii. SceneLoaded clears the hooks' cached pointers
 * and reapplies the debug view.
 */
using EyeTracking.Data;
using Il2CppSLZ.Bonelab.SaveData;
using Il2CppSLZ.Graphics2.VRS;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace EyeTracking.VRS
{
    internal class VRSManager
    {
        internal const int MinArea = 10;
        internal const int MaxArea = 70;
        private const float ClosedThreshold = 0.05f;

        internal bool IsAvailable { get; private set; }
        internal bool IsActive => IsAvailable && Core.Instance.PreferencesManager.VRSEnabled.Value && Tracking.EyeEnabled;
        internal bool HasGaze { get; private set; }

        private Vector3 leftRay;
        private Vector3 rightRay;

        internal FoveationStrength Strength => Core.Instance.PreferencesManager.VRSStrength.Value;
        /// <summary>
        /// The area preference is clamped to 10–70 and halved into a radius fraction. An area of 40
        /// gives 0.2, and the largest possible value is 0.35.
        /// </summary>
        internal float InnerRadius => Math.Clamp(Core.Instance.PreferencesManager.VRSArea.Value, MinArea, MaxArea) / 200f;
        internal float OuterRadius
        {
            get
            {
                // A wider blend band for Low strength and a narrower one for High. With area 40 at
                // default strength, the outer radius is 0.2 + 0.09 = 0.29.
                float blend = Strength switch
                {
                    FoveationStrength.Low => 0.12f,
                    FoveationStrength.High => 0.06f,
                    _ => 0.09f
                };
                return InnerRadius + blend;
            }
        }

        internal VRSManager()
        {
            try
            {
                VRSHooks.Attach();
                IsAvailable = true;
            }
            catch (Exception ex)
            {
                IsAvailable = false;
                Core.Instance.LoggerInstance.Error($"Foveated rendering is not available: {ex}");
                // Undoes any hooks that were attached before the failure; errors from that undo
                // are ignored.
                try { VRSHooks.Detach(); } catch (Exception) { }
            }
        }

        internal void Update()
        {
            if (!IsAvailable) return;
            if (!IsActive)
            {
                HasGaze = false;
                return;
            }

            EyeData data = Tracking.EyeData;
            bool leftOpen = data.Left.Openness >= ClosedThreshold;
            bool rightOpen = data.Right.Openness >= ClosedThreshold;
            // When both eyes are closed, the previous rays and HasGaze are kept, so a blink holds
            // the last gaze.
            if (!leftOpen && !rightOpen) return;

            // A single closed eye borrows the open eye's ray, so both centers follow the open eye.
            leftRay = ToRay(leftOpen ? data.Left : data.Right);
            rightRay = ToRay(rightOpen ? data.Right : data.Left);
            HasGaze = true;
        }

        internal void SceneLoaded()
        {
            if (!IsAvailable) return;
            // Cached camera and feature pointers from the previous scene must not be reused.
            VRSHooks.Reset();
            SetDebugView(Core.Instance.PreferencesManager.VRSDebugVisualization.Value);
        }

        internal void SetDebugView(bool enabled)
        {
            // Disabling first makes the toggle always end in the enabled state, whatever state the
            // game was in.
            GraphicsManager.DisableFoveatedVisualization();
            if (enabled) GraphicsManager.ToggleFoveatedVisualization();
        }

        internal bool TryProject(Transform camera, XRPass xr, int viewCount, out Vector4 centers)
        {
            centers = default;
            if (!HasGaze) return false;

            Vector3 leftView = leftRay;
            Vector3 rightView = rightRay;
            // With one view per pass, the pass id selects the eye.
            int lastView = viewCount - 1;
            if (lastView == 0)
            {
                if (xr.multipassId == 1) leftView = rightView;
                rightView = leftView;
            }
            // If either eye fails to project, the method returns false with centers left at
            // default.
            if (!TryCenter(camera, xr, 0, leftView, out Vector2 left)) return false;
            if (!TryCenter(camera, xr, lastView, rightView, out Vector2 right)) return false;

            centers = new Vector4(left.x, left.y, right.x, right.y);
            return true;
        }

        internal VRSRadii ApplyRadii(VRSRadii radii)
        {
            radii.RDMInnerRadius = InnerRadius;
            radii.RDMOuterRadius = OuterRadius;
            return radii;
        }

        private static bool TryCenter(Transform camera, XRPass xr, int view, Vector3 ray, out Vector2 center)
        {
            center = default;
            // The camera transform moves the eye-local ray into world space, and the XR view
            // matrix moves it into view space, where visible points have negative z.
            Vector3 direction = xr.GetViewMatrix(view).MultiplyVector(camera.TransformDirection(ray));
            if (direction.z >= -0.001f) return false;

            Vector4 clip = xr.GetProjMatrix(view) * new Vector4(direction.x, direction.y, direction.z, 1f);
            if (clip.w <= 0.001f) return false;
            // NDC runs from -1 to 1 and is mapped to 0 to 1 and clamped. Example: clip.x / clip.w
            // = 0.5 gives 0.75.
            center = new Vector2(Mathf.Clamp01(0.5f + 0.5f * clip.x / clip.w), Mathf.Clamp01(0.5f + 0.5f * clip.y / clip.w));
            return float.IsFinite(center.x) && float.IsFinite(center.y);
        }

        private static Vector3 ToRay(SingleEyeData eye)
        {
            float x = eye.GazeX;
            float y = eye.GazeY;
            // z completes a unit vector. Gaze (0.6, 0) gives z = 0.8, and gaze at or beyond the
            // unit circle gives z = 0.01.
            return new Vector3(x, y, MathF.Sqrt(MathF.Max(0.0001f, 1f - x * x - y * y)));
        }
    }
}
