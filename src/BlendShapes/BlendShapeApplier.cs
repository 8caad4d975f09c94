/*
 * Drives an avatar's skinned-mesh blend shapes from tracking data each time ApplyBlendShapes is
 * called. It first makes sure the avatar has an AvatarExpressionDescriptor and optionally
 * auto-maps it once. It then stores the renderer and its blend shape count in static fields that
 * every Apply call reads. The eye, face and viseme groups each receive either live data or a
 * neutral instance, depending on their enable flags. Every slot passes through Apply, which skips
 * unmapped or out-of-range indices, scales by a multiplier clamped to 0..2 and writes a 0..100
 * weight; ApplySigned splits one signed value across a positive and a negative slot.
 */
using EyeTracking.Data;
using EyeTracking.EyeTrackingSDK;
using Il2CppInterop.Runtime.InteropTypes.Fields;
using Il2CppSLZ.VRMK;
using UnityEngine;

namespace EyeTracking.BlendShapes
{
    /// <summary>
    /// No per-avatar state is kept between calls; the renderer and count fields are only meaningful
    /// while ApplyBlendShapes is running.
    /// </summary>
    internal static class BlendShapeApplier
    {
        /// <summary>
        /// Set by ApplyBlendShapes before any Apply call and cleared afterwards; Apply writes every
        /// weight through it, so Apply has no target outside that window.
        /// </summary>
        private static SkinnedMeshRenderer renderer;
        /// <summary>
        /// Upper bound for slot indices, taken from the current mesh; Apply ignores any index at or
        /// beyond it, so a descriptor that holds larger indices never writes past the mesh's
        /// shapes.
        /// </summary>
        private static int blendShapeCount;
        /// <summary>
        /// Neutral inputs substituted when a tracking source is off, so every mapped slot is still
        /// written on each call instead of keeping its last tracked weight.
        /// </summary>
        private static readonly EyeData NeutralEye = new();
        private static readonly FaceData NeutralFace = new();
        private static readonly VisemeData NeutralVisemes = new();
        /// <summary>
        /// Reference diameter for PupilWeight: a 5 mm pupil yields weight 0, so neither the
        /// dilation nor the constrict shape is driven.
        /// </summary>
        private const float NeutralPupilMm = 5f;
        /// <summary>
        /// Bounds applied to every per-slot multiplier in Apply; a stored multiplier of 3 acts as 2
        /// and a negative one acts as 0.
        /// </summary>
        private const float MinMultiplier = 0f;
        private const float MaxMultiplier = 2f;

        /// <summary>
        /// Order matters here: the descriptor must exist and be mapped before the renderer is read
        /// from it, and renderer and blendShapeCount must be set before the three group methods
        /// run.
        /// </summary>
        internal static void ApplyBlendShapes(Il2CppSLZ.VRMK.Avatar avatar)
        {
            var descriptor = avatar.GetComponent<AvatarExpressionDescriptor>();
            // An avatar without a descriptor gets one added, and its slots and multipliers are
            // reset through ExpressionAutoMapper before any slot is read.
            if (descriptor == null)
            {
                descriptor = avatar.gameObject.AddComponent<AvatarExpressionDescriptor>();
                ExpressionAutoMapper.ResetSlots(descriptor);
                ExpressionAutoMapper.ResetMultipliers(descriptor);
            }

            // isAutoMapped makes mapping run once per descriptor; without setting it just below,
            // Map would run on every call while the preference is on. Turning the preference off
            // later does not clear the flag.
            if (Core.Instance.PreferencesManager.AutoMapBlendShapes.Value && !descriptor.isAutoMapped)
            {
                ExpressionAutoMapper.Map(descriptor);
                descriptor.isAutoMapped = true;
            }

            // The mapped renderer becomes the target for every write in this call; with no
            // renderer or no mesh there is nothing to index, so no weight is written.
            renderer = descriptor.skinnedMeshRenderer.Value;
            if (renderer == null || renderer.sharedMesh == null)
                return;

            // Read on every call so the bounds check in Apply matches the mesh actually being
            // written.
            blendShapeCount = renderer.sharedMesh.blendShapeCount;
            // Each group falls back to its neutral instance when disabled; visemes are gated by
            // the user preference rather than by a Tracking flag.
            ApplyEyeBlendShapes(descriptor, Tracking.EyeEnabled ? Tracking.EyeData : NeutralEye);
            ApplyFaceBlendShapes(descriptor, Tracking.FaceEnabled ? Tracking.FaceData : NeutralFace);
            ApplyVisemeBlendShapes(descriptor, Core.Instance.PreferencesManager.VisemesEnabled.Value ? Tracking.VisemeData : NeutralVisemes);
            // Cleared so the static field keeps no renderer reference between calls.
            renderer = null;
        }

        /// <summary>
        /// Eye data arrives as openness and pupil diameter, so the closure slots take inverted
        /// openness: openness 0.25 gives an input of 0.75. Left, right and the value from
        /// eye.Combined() each feed their own slots.
        /// </summary>
        private static void ApplyEyeBlendShapes(AvatarExpressionDescriptor d, EyeData eye)
        {
            var r = eye.Right;
            var l = eye.Left;
            var c = eye.Combined();
            Apply(d.EyeBlinkRight, d.EyeBlinkRightMultiplier, 1.0f - r.Openness);
            Apply(d.EyeBlinkLeft, d.EyeBlinkLeftMultiplier, 1.0f - l.Openness);
            Apply(d.EyeClosedRight, d.EyeClosedRightMultiplier, 1.0f - r.Openness);
            Apply(d.EyeClosedLeft, d.EyeClosedLeftMultiplier, 1.0f - l.Openness);
            Apply(d.EyeClosed, d.EyeClosedMultiplier, 1.0f - c.Openness);
            // Pupil slots, per eye and combined, take the diameter normalised to this eye data's
            // MinDilation..MaxDilation range.
            Apply(d.PupilDilationRight, d.PupilDilationRightMultiplier, NormalizePupil(eye, r.PupilDiameterMm));
            Apply(d.PupilDilationLeft, d.PupilDilationLeftMultiplier, NormalizePupil(eye, l.PupilDiameterMm));
            Apply(d.PupilDilation, d.PupilDilationMultiplier, NormalizePupil(eye, c.PupilDiameterMm));

            // PupilWeight turns a diameter into a signed value around NeutralPupilMm, and
            // ApplySigned sends the positive part to dilation and the negative part to constrict.
            // For example, 7.5 mm gives 0.5 on EyeDilationRight and 0 on EyeConstrictRight.
            ApplySigned(d.EyeDilationRight, d.EyeDilationRightMultiplier,
                d.EyeConstrictRight, d.EyeConstrictRightMultiplier, PupilWeight(r.PupilDiameterMm));
            ApplySigned(d.EyeDilationLeft, d.EyeDilationLeftMultiplier,
                d.EyeConstrictLeft, d.EyeConstrictLeftMultiplier, PupilWeight(l.PupilDiameterMm));
        }


        /// <summary>
        /// Face values are first written one-to-one to matching slots, then combined into derived
        /// slots: side averages, weighted blends and signed differences. Each derived slot is
        /// independent, and Apply skips any slot left unmapped.
        /// </summary>
        private static void ApplyFaceBlendShapes(AvatarExpressionDescriptor d, FaceData f)
        {
            Apply(d.EyeSquintRight, d.EyeSquintRightMultiplier, f.EyeSquintRight);
            Apply(d.EyeSquintLeft, d.EyeSquintLeftMultiplier, f.EyeSquintLeft);
            Apply(d.EyeWideRight, d.EyeWideRightMultiplier, f.EyeWideRight);
            Apply(d.EyeWideLeft, d.EyeWideLeftMultiplier, f.EyeWideLeft);

            Apply(d.BrowPinchRight, d.BrowPinchRightMultiplier, f.BrowPinchRight);
            Apply(d.BrowPinchLeft, d.BrowPinchLeftMultiplier, f.BrowPinchLeft);
            Apply(d.BrowLowererRight, d.BrowLowererRightMultiplier, f.BrowLowererRight);
            Apply(d.BrowLowererLeft, d.BrowLowererLeftMultiplier, f.BrowLowererLeft);
            Apply(d.BrowInnerUpRight, d.BrowInnerUpRightMultiplier, f.BrowInnerUpRight);
            Apply(d.BrowInnerUpLeft, d.BrowInnerUpLeftMultiplier, f.BrowInnerUpLeft);
            Apply(d.BrowOuterUpRight, d.BrowOuterUpRightMultiplier, f.BrowOuterUpRight);
            Apply(d.BrowOuterUpLeft, d.BrowOuterUpLeftMultiplier, f.BrowOuterUpLeft);

            Apply(d.NoseSneerRight, d.NoseSneerRightMultiplier, f.NoseSneerRight);
            Apply(d.NoseSneerLeft, d.NoseSneerLeftMultiplier, f.NoseSneerLeft);
            Apply(d.NasalDilationRight, d.NasalDilationRightMultiplier, f.NasalDilationRight);
            Apply(d.NasalDilationLeft, d.NasalDilationLeftMultiplier, f.NasalDilationLeft);
            Apply(d.NasalConstrictRight, d.NasalConstrictRightMultiplier, f.NasalConstrictRight);
            Apply(d.NasalConstrictLeft, d.NasalConstrictLeftMultiplier, f.NasalConstrictLeft);

            Apply(d.CheekSquintRight, d.CheekSquintRightMultiplier, f.CheekSquintRight);
            Apply(d.CheekSquintLeft, d.CheekSquintLeftMultiplier, f.CheekSquintLeft);
            Apply(d.CheekPuffRight, d.CheekPuffRightMultiplier, f.CheekPuffRight);
            Apply(d.CheekPuffLeft, d.CheekPuffLeftMultiplier, f.CheekPuffLeft);
            Apply(d.CheekSuckRight, d.CheekSuckRightMultiplier, f.CheekSuckRight);
            Apply(d.CheekSuckLeft, d.CheekSuckLeftMultiplier, f.CheekSuckLeft);

            Apply(d.JawOpen, d.JawOpenMultiplier, f.JawOpen);
            Apply(d.JawRight, d.JawRightMultiplier, f.JawRight);
            Apply(d.JawLeft, d.JawLeftMultiplier, f.JawLeft);
            Apply(d.JawForward, d.JawForwardMultiplier, f.JawForward);
            Apply(d.JawBackward, d.JawBackwardMultiplier, f.JawBackward);
            Apply(d.JawClench, d.JawClenchMultiplier, f.JawClench);
            Apply(d.JawMandibleRaise, d.JawMandibleRaiseMultiplier, f.JawMandibleRaise);

            Apply(d.MouthClosed, d.MouthClosedMultiplier, f.MouthClosed);
            Apply(d.LipSuckUpperRight, d.LipSuckUpperRightMultiplier, f.LipSuckUpperRight);
            Apply(d.LipSuckUpperLeft, d.LipSuckUpperLeftMultiplier, f.LipSuckUpperLeft);
            Apply(d.LipSuckLowerRight, d.LipSuckLowerRightMultiplier, f.LipSuckLowerRight);
            Apply(d.LipSuckLowerLeft, d.LipSuckLowerLeftMultiplier, f.LipSuckLowerLeft);
            Apply(d.LipSuckCornerRight, d.LipSuckCornerRightMultiplier, f.LipSuckCornerRight);
            Apply(d.LipSuckCornerLeft, d.LipSuckCornerLeftMultiplier, f.LipSuckCornerLeft);
            Apply(d.LipFunnelUpperRight, d.LipFunnelUpperRightMultiplier, f.LipFunnelUpperRight);
            Apply(d.LipFunnelUpperLeft, d.LipFunnelUpperLeftMultiplier, f.LipFunnelUpperLeft);
            Apply(d.LipFunnelLowerRight, d.LipFunnelLowerRightMultiplier, f.LipFunnelLowerRight);
            Apply(d.LipFunnelLowerLeft, d.LipFunnelLowerLeftMultiplier, f.LipFunnelLowerLeft);
            Apply(d.LipPuckerUpperRight, d.LipPuckerUpperRightMultiplier, f.LipPuckerUpperRight);
            Apply(d.LipPuckerUpperLeft, d.LipPuckerUpperLeftMultiplier, f.LipPuckerUpperLeft);
            Apply(d.LipPuckerLowerRight, d.LipPuckerLowerRightMultiplier, f.LipPuckerLowerRight);
            Apply(d.LipPuckerLowerLeft, d.LipPuckerLowerLeftMultiplier, f.LipPuckerLowerLeft);
            Apply(d.MouthUpperUpRight, d.MouthUpperUpRightMultiplier, f.MouthUpperUpRight);
            Apply(d.MouthUpperUpLeft, d.MouthUpperUpLeftMultiplier, f.MouthUpperUpLeft);
            Apply(d.MouthUpperDeepenRight, d.MouthUpperDeepenRightMultiplier, f.MouthUpperDeepenRight);
            Apply(d.MouthUpperDeepenLeft, d.MouthUpperDeepenLeftMultiplier, f.MouthUpperDeepenLeft);
            Apply(d.MouthLowerDownRight, d.MouthLowerDownRightMultiplier, f.MouthLowerDownRight);
            Apply(d.MouthLowerDownLeft, d.MouthLowerDownLeftMultiplier, f.MouthLowerDownLeft);
            Apply(d.MouthUpperRight, d.MouthUpperRightMultiplier, f.MouthUpperRight);
            Apply(d.MouthUpperLeft, d.MouthUpperLeftMultiplier, f.MouthUpperLeft);
            Apply(d.MouthLowerRight, d.MouthLowerRightMultiplier, f.MouthLowerRight);
            Apply(d.MouthLowerLeft, d.MouthLowerLeftMultiplier, f.MouthLowerLeft);
            Apply(d.MouthCornerPullRight, d.MouthCornerPullRightMultiplier, f.MouthCornerPullRight);
            Apply(d.MouthCornerPullLeft, d.MouthCornerPullLeftMultiplier, f.MouthCornerPullLeft);
            Apply(d.MouthCornerSlantRight, d.MouthCornerSlantRightMultiplier, f.MouthCornerSlantRight);
            Apply(d.MouthCornerSlantLeft, d.MouthCornerSlantLeftMultiplier, f.MouthCornerSlantLeft);
            Apply(d.MouthFrownRight, d.MouthFrownRightMultiplier, f.MouthFrownRight);
            Apply(d.MouthFrownLeft, d.MouthFrownLeftMultiplier, f.MouthFrownLeft);
            Apply(d.MouthStretchRight, d.MouthStretchRightMultiplier, f.MouthStretchRight);
            Apply(d.MouthStretchLeft, d.MouthStretchLeftMultiplier, f.MouthStretchLeft);
            Apply(d.MouthDimpleRight, d.MouthDimpleRightMultiplier, f.MouthDimpleRight);
            Apply(d.MouthDimpleLeft, d.MouthDimpleLeftMultiplier, f.MouthDimpleLeft);
            Apply(d.MouthRaiserUpper, d.MouthRaiserUpperMultiplier, f.MouthRaiserUpper);
            Apply(d.MouthRaiserLower, d.MouthRaiserLowerMultiplier, f.MouthRaiserLower);
            Apply(d.MouthPressRight, d.MouthPressRightMultiplier, f.MouthPressRight);
            Apply(d.MouthPressLeft, d.MouthPressLeftMultiplier, f.MouthPressLeft);
            Apply(d.MouthTightenerRight, d.MouthTightenerRightMultiplier, f.MouthTightenerRight);
            Apply(d.MouthTightenerLeft, d.MouthTightenerLeftMultiplier, f.MouthTightenerLeft);

            Apply(d.TongueOut, d.TongueOutMultiplier, f.TongueOut);
            Apply(d.TongueUp, d.TongueUpMultiplier, f.TongueUp);
            Apply(d.TongueDown, d.TongueDownMultiplier, f.TongueDown);
            Apply(d.TongueRight, d.TongueRightMultiplier, f.TongueRight);
            Apply(d.TongueLeft, d.TongueLeftMultiplier, f.TongueLeft);
            Apply(d.TongueRoll, d.TongueRollMultiplier, f.TongueRoll);
            Apply(d.TongueBendDown, d.TongueBendDownMultiplier, f.TongueBendDown);
            Apply(d.TongueCurlUp, d.TongueCurlUpMultiplier, f.TongueCurlUp);
            Apply(d.TongueSquish, d.TongueSquishMultiplier, f.TongueSquish);
            Apply(d.TongueFlat, d.TongueFlatMultiplier, f.TongueFlat);
            Apply(d.TongueTwistRight, d.TongueTwistRightMultiplier, f.TongueTwistRight);
            Apply(d.TongueTwistLeft, d.TongueTwistLeftMultiplier, f.TongueTwistLeft);

            Apply(d.SoftPalateClose, d.SoftPalateCloseMultiplier, f.SoftPalateClose);
            Apply(d.ThroatSwallow, d.ThroatSwallowMultiplier, f.ThroatSwallow);
            Apply(d.NeckFlexRight, d.NeckFlexRightMultiplier, f.NeckFlexRight);
            Apply(d.NeckFlexLeft, d.NeckFlexLeftMultiplier, f.NeckFlexLeft);

            // Weighted blends whose weights sum to 1, so inputs within 0..1 stay within 0..1. For
            // example, outer 0.5 and inner 1.0 give 0.5 × 0.6 + 1.0 × 0.4 = 0.7.
            float browUpRight = f.BrowOuterUpRight * 0.6f + f.BrowInnerUpRight * 0.4f;
            float browUpLeft = f.BrowOuterUpLeft * 0.6f + f.BrowInnerUpLeft * 0.4f;
            float browDownRight = f.BrowLowererRight * 0.75f + f.BrowPinchRight * 0.25f;
            float browDownLeft = f.BrowLowererLeft * 0.75f + f.BrowPinchLeft * 0.25f;
            // Smile weights the corner pull most: pull 1.0 and slant 0.5 give 0.8 + 0.1 = 0.9. Sad
            // takes whichever of frown or stretch is stronger, not their sum.
            float smileRight = f.MouthCornerPullRight * 0.8f + f.MouthCornerSlantRight * 0.2f;
            float smileLeft = f.MouthCornerPullLeft * 0.8f + f.MouthCornerSlantLeft * 0.2f;
            float sadRight = Mathf.Max(f.MouthFrownRight, f.MouthStretchRight);
            float sadLeft = Mathf.Max(f.MouthFrownLeft, f.MouthStretchLeft);

            Apply(d.BrowUpRight, d.BrowUpRightMultiplier, browUpRight);
            Apply(d.BrowUpLeft, d.BrowUpLeftMultiplier, browUpLeft);
            Apply(d.BrowDownRight, d.BrowDownRightMultiplier, browDownRight);
            Apply(d.BrowDownLeft, d.BrowDownLeftMultiplier, browDownLeft);
            Apply(d.MouthSmileRight, d.MouthSmileRightMultiplier, smileRight);
            Apply(d.MouthSmileLeft, d.MouthSmileLeftMultiplier, smileLeft);
            Apply(d.MouthSadRight, d.MouthSadRightMultiplier, sadRight);
            Apply(d.MouthSadLeft, d.MouthSadLeftMultiplier, sadLeft);
            // The combined squint and wide slots take the stronger side rather than the average,
            // so a one-eye expression still shows at full strength.
            Apply(d.EyeSquint, d.EyeSquintMultiplier, Mathf.Max(f.EyeSquintRight, f.EyeSquintLeft));
            Apply(d.EyeWide, d.EyeWideMultiplier, Mathf.Max(f.EyeWideRight, f.EyeWideLeft));

            // Brow expression is raise minus lower. Inner 1.0 and outer 1.0 give min(1, 1.0) = 1,
            // and with browDown 0.2 the result is 0.8, which drives the _Pos slot; a lowered brow
            // yields a negative value and drives _Neg instead.
            float browExRight = Mathf.Min(1f, f.BrowInnerUpRight * 0.5f + f.BrowOuterUpRight * 0.5f) - browDownRight;
            float browExLeft = Mathf.Min(1f, f.BrowInnerUpLeft * 0.5f + f.BrowOuterUpLeft * 0.5f) - browDownLeft;
            // Both-side slots average right and left: 0.7 and 0.3 give 0.5.
            Apply(d.BrowUp, d.BrowUpMultiplier, (browUpRight + browUpLeft) * 0.5f);
            Apply(d.BrowDown, d.BrowDownMultiplier, (browDownRight + browDownLeft) * 0.5f);
            Apply(d.BrowInnerUp, d.BrowInnerUpMultiplier, (f.BrowInnerUpRight + f.BrowInnerUpLeft) * 0.5f);
            Apply(d.BrowOuterUp, d.BrowOuterUpMultiplier, (f.BrowOuterUpRight + f.BrowOuterUpLeft) * 0.5f);
            ApplySigned(d.BrowExpressionRight_Pos, d.BrowExpressionRight_PosMultiplier,
                d.BrowExpressionRight_Neg, d.BrowExpressionRight_NegMultiplier, browExRight);
            ApplySigned(d.BrowExpressionLeft_Pos, d.BrowExpressionLeft_PosMultiplier,
                d.BrowExpressionLeft_Neg, d.BrowExpressionLeft_NegMultiplier, browExLeft);
            ApplySigned(d.BrowExpression_Pos, d.BrowExpression_PosMultiplier,
                d.BrowExpression_Neg, d.BrowExpression_NegMultiplier, (browExRight + browExLeft) * 0.5f);

            Apply(d.NoseSneer, d.NoseSneerMultiplier, (f.NoseSneerRight + f.NoseSneerLeft) * 0.5f);
            Apply(d.CheekSquint, d.CheekSquintMultiplier, (f.CheekSquintRight + f.CheekSquintLeft) * 0.5f);
            Apply(d.CheekSuck, d.CheekSuckMultiplier, (f.CheekSuckRight + f.CheekSuckLeft) * 0.5f);
            // Puff minus suck: puff 0.6 with no suck gives +0.6 on _Pos, while suck 0.4 with no
            // puff gives -0.4, written as 0.4 on _Neg.
            ApplySigned(d.CheekPuffSuckRight_Pos, d.CheekPuffSuckRight_PosMultiplier,
                d.CheekPuffSuckRight_Neg, d.CheekPuffSuckRight_NegMultiplier, f.CheekPuffRight - f.CheekSuckRight);
            ApplySigned(d.CheekPuffSuckLeft_Pos, d.CheekPuffSuckLeft_PosMultiplier,
                d.CheekPuffSuckLeft_Neg, d.CheekPuffSuckLeft_NegMultiplier, f.CheekPuffLeft - f.CheekSuckLeft);
            ApplySigned(d.CheekPuffSuck_Pos, d.CheekPuffSuck_PosMultiplier,
                d.CheekPuffSuck_Neg, d.CheekPuffSuck_NegMultiplier, (f.CheekPuffRight + f.CheekPuffLeft) * 0.5f - (f.CheekSuckRight + f.CheekSuckLeft) * 0.5f);

            // Opposing pairs become one signed axis: JawRight 0.3 and JawLeft 0.1 give 0.2 on
            // JawX_Pos and 0 on JawX_Neg.
            ApplySigned(d.JawX_Pos, d.JawX_PosMultiplier, d.JawX_Neg, d.JawX_NegMultiplier, f.JawRight - f.JawLeft);
            ApplySigned(d.JawZ_Pos, d.JawZ_PosMultiplier, d.JawZ_Neg, d.JawZ_NegMultiplier, f.JawForward - f.JawBackward);

            // Upper and lower lip values are averaged across sides once, then reused for the
            // per-lip slots and, averaged again, for the whole-mouth slots.
            float lipSuckUpper = (f.LipSuckUpperRight + f.LipSuckUpperLeft) * 0.5f;
            float lipSuckLower = (f.LipSuckLowerRight + f.LipSuckLowerLeft) * 0.5f;
            float lipFunnelUpper = (f.LipFunnelUpperRight + f.LipFunnelUpperLeft) * 0.5f;
            float lipFunnelLower = (f.LipFunnelLowerRight + f.LipFunnelLowerLeft) * 0.5f;
            float lipPuckerUpper = (f.LipPuckerUpperRight + f.LipPuckerUpperLeft) * 0.5f;
            float lipPuckerLower = (f.LipPuckerLowerRight + f.LipPuckerLowerLeft) * 0.5f;
            Apply(d.LipSuckUpper, d.LipSuckUpperMultiplier, lipSuckUpper);
            Apply(d.LipSuckLower, d.LipSuckLowerMultiplier, lipSuckLower);
            Apply(d.LipSuck, d.LipSuckMultiplier, (lipSuckUpper + lipSuckLower) * 0.5f);
            Apply(d.LipFunnelUpper, d.LipFunnelUpperMultiplier, lipFunnelUpper);
            Apply(d.LipFunnelLower, d.LipFunnelLowerMultiplier, lipFunnelLower);
            Apply(d.LipFunnel, d.LipFunnelMultiplier, (lipFunnelUpper + lipFunnelLower) * 0.5f);
            Apply(d.LipPuckerUpper, d.LipPuckerUpperMultiplier, lipPuckerUpper);
            Apply(d.LipPuckerLower, d.LipPuckerLowerMultiplier, lipPuckerLower);
            Apply(d.LipPuckerRight, d.LipPuckerRightMultiplier, (f.LipPuckerUpperRight + f.LipPuckerLowerRight) * 0.5f);
            Apply(d.LipPuckerLeft, d.LipPuckerLeftMultiplier, (f.LipPuckerUpperLeft + f.LipPuckerLowerLeft) * 0.5f);
            Apply(d.LipPucker, d.LipPuckerMultiplier, (lipPuckerUpper + lipPuckerLower) * 0.5f);
            // Suck minus funnel per lip, so _Pos carries suck and _Neg carries funnel whenever
            // funnel is the larger of the two.
            ApplySigned(d.LipSuckFunnelUpper_Pos, d.LipSuckFunnelUpper_PosMultiplier,
                d.LipSuckFunnelUpper_Neg, d.LipSuckFunnelUpper_NegMultiplier, lipSuckUpper - lipFunnelUpper);
            ApplySigned(d.LipSuckFunnelLower_Pos, d.LipSuckFunnelLower_PosMultiplier,
                d.LipSuckFunnelLower_Neg, d.LipSuckFunnelLower_NegMultiplier, lipSuckLower - lipFunnelLower);
            ApplySigned(d.LipSuckFunnelUpperRight_Pos, d.LipSuckFunnelUpperRight_PosMultiplier,
                d.LipSuckFunnelUpperRight_Neg, d.LipSuckFunnelUpperRight_NegMultiplier, f.LipSuckUpperRight - f.LipFunnelUpperRight);
            ApplySigned(d.LipSuckFunnelUpperLeft_Pos, d.LipSuckFunnelUpperLeft_PosMultiplier,
                d.LipSuckFunnelUpperLeft_Neg, d.LipSuckFunnelUpperLeft_NegMultiplier, f.LipSuckUpperLeft - f.LipFunnelUpperLeft);
            ApplySigned(d.LipSuckFunnelLowerRight_Pos, d.LipSuckFunnelLowerRight_PosMultiplier,
                d.LipSuckFunnelLowerRight_Neg, d.LipSuckFunnelLowerRight_NegMultiplier, f.LipSuckLowerRight - f.LipFunnelLowerRight);
            ApplySigned(d.LipSuckFunnelLowerLeft_Pos, d.LipSuckFunnelLowerLeft_PosMultiplier,
                d.LipSuckFunnelLowerLeft_Neg, d.LipSuckFunnelLowerLeft_NegMultiplier, f.LipSuckLowerLeft - f.LipFunnelLowerLeft);

            float tightener = (f.MouthTightenerRight + f.MouthTightenerLeft) * 0.5f;
            float stretch = (f.MouthStretchRight + f.MouthStretchLeft) * 0.5f;
            float upperUp = (f.MouthUpperUpRight + f.MouthUpperUpLeft) * 0.5f;
            float lowerDown = (f.MouthLowerDownRight + f.MouthLowerDownLeft) * 0.5f;
            // Corner Y subtracts frown from slant. The smile-frown and smile-sad values reuse
            // smileRight, smileLeft, sadRight and sadLeft from above, so those must be assigned
            // first.
            float cornerYRight = f.MouthCornerSlantRight - f.MouthFrownRight;
            float cornerYLeft = f.MouthCornerSlantLeft - f.MouthFrownLeft;
            float smileFrownRight = smileRight - f.MouthFrownRight;
            float smileFrownLeft = smileLeft - f.MouthFrownLeft;
            float smileSadRight = smileRight - sadRight;
            float smileSadLeft = smileLeft - sadLeft;
            // Averages upper and lower offsets per side before taking right minus left: right
            // upper 0.4 and lower 0.2 against a zero left side give 0.3.
            ApplySigned(d.MouthX_Pos, d.MouthX_PosMultiplier, d.MouthX_Neg, d.MouthX_NegMultiplier,
                (f.MouthUpperRight + f.MouthLowerRight) * 0.5f - (f.MouthUpperLeft + f.MouthLowerLeft) * 0.5f);
            ApplySigned(d.MouthUpperX_Pos, d.MouthUpperX_PosMultiplier, d.MouthUpperX_Neg, d.MouthUpperX_NegMultiplier, f.MouthUpperRight - f.MouthUpperLeft);
            ApplySigned(d.MouthLowerX_Pos, d.MouthLowerX_PosMultiplier, d.MouthLowerX_Neg, d.MouthLowerX_NegMultiplier, f.MouthLowerRight - f.MouthLowerLeft);
            Apply(d.MouthUpperUp, d.MouthUpperUpMultiplier, upperUp);
            Apply(d.MouthLowerDown, d.MouthLowerDownMultiplier, lowerDown);
            // Mouth open is the mean of the side-averaged upper-up and lower-down values.
            Apply(d.MouthOpen, d.MouthOpenMultiplier, (upperUp + lowerDown) * 0.5f);
            Apply(d.MouthStretch, d.MouthStretchMultiplier, stretch);
            Apply(d.MouthTightener, d.MouthTightenerMultiplier, tightener);
            Apply(d.MouthPress, d.MouthPressMultiplier, (f.MouthPressRight + f.MouthPressLeft) * 0.5f);
            Apply(d.MouthDimple, d.MouthDimpleMultiplier, (f.MouthDimpleRight + f.MouthDimpleLeft) * 0.5f);
            ApplySigned(d.MouthTightenerStretch_Pos, d.MouthTightenerStretch_PosMultiplier,
                d.MouthTightenerStretch_Neg, d.MouthTightenerStretch_NegMultiplier, tightener - stretch);
            ApplySigned(d.MouthTightenerStretchRight_Pos, d.MouthTightenerStretchRight_PosMultiplier,
                d.MouthTightenerStretchRight_Neg, d.MouthTightenerStretchRight_NegMultiplier, f.MouthTightenerRight - f.MouthStretchRight);
            ApplySigned(d.MouthTightenerStretchLeft_Pos, d.MouthTightenerStretchLeft_PosMultiplier,
                d.MouthTightenerStretchLeft_Neg, d.MouthTightenerStretchLeft_NegMultiplier, f.MouthTightenerLeft - f.MouthStretchLeft);
            ApplySigned(d.MouthCornerYRight_Pos, d.MouthCornerYRight_PosMultiplier,
                d.MouthCornerYRight_Neg, d.MouthCornerYRight_NegMultiplier, cornerYRight);
            ApplySigned(d.MouthCornerYLeft_Pos, d.MouthCornerYLeft_PosMultiplier,
                d.MouthCornerYLeft_Neg, d.MouthCornerYLeft_NegMultiplier, cornerYLeft);
            ApplySigned(d.MouthCornerY_Pos, d.MouthCornerY_PosMultiplier,
                d.MouthCornerY_Neg, d.MouthCornerY_NegMultiplier, (cornerYRight + cornerYLeft) * 0.5f);
            ApplySigned(d.SmileFrownRight_Pos, d.SmileFrownRight_PosMultiplier,
                d.SmileFrownRight_Neg, d.SmileFrownRight_NegMultiplier, smileFrownRight);
            ApplySigned(d.SmileFrownLeft_Pos, d.SmileFrownLeft_PosMultiplier,
                d.SmileFrownLeft_Neg, d.SmileFrownLeft_NegMultiplier, smileFrownLeft);
            ApplySigned(d.SmileFrown_Pos, d.SmileFrown_PosMultiplier,
                d.SmileFrown_Neg, d.SmileFrown_NegMultiplier, (smileFrownRight + smileFrownLeft) * 0.5f);
            ApplySigned(d.SmileSadRight_Pos, d.SmileSadRight_PosMultiplier,
                d.SmileSadRight_Neg, d.SmileSadRight_NegMultiplier, smileSadRight);
            ApplySigned(d.SmileSadLeft_Pos, d.SmileSadLeft_PosMultiplier,
                d.SmileSadLeft_Neg, d.SmileSadLeft_NegMultiplier, smileSadLeft);
            ApplySigned(d.SmileSad_Pos, d.SmileSad_PosMultiplier,
                d.SmileSad_Neg, d.SmileSad_NegMultiplier, (smileSadRight + smileSadLeft) * 0.5f);

            // Tongue axes follow the same pattern: the first named direction maps to _Pos and its
            // opposite to _Neg.
            ApplySigned(d.TongueX_Pos, d.TongueX_PosMultiplier, d.TongueX_Neg, d.TongueX_NegMultiplier, f.TongueRight - f.TongueLeft);
            ApplySigned(d.TongueY_Pos, d.TongueY_PosMultiplier, d.TongueY_Neg, d.TongueY_NegMultiplier, f.TongueUp - f.TongueDown);
            ApplySigned(d.TongueArchY_Pos, d.TongueArchY_PosMultiplier, d.TongueArchY_Neg, d.TongueArchY_NegMultiplier, f.TongueCurlUp - f.TongueBendDown);
            ApplySigned(d.TongueShape_Pos, d.TongueShape_PosMultiplier, d.TongueShape_Neg, d.TongueShape_NegMultiplier, f.TongueFlat - f.TongueSquish);
        }

        /// <summary>
        /// Visemes map one-to-one with no derived slots; while visemes are disabled, NeutralVisemes
        /// is what arrives here.
        /// </summary>
        private static void ApplyVisemeBlendShapes(AvatarExpressionDescriptor d, VisemeData v)
        {
            Apply(d.VisemeSil, d.VisemeSilMultiplier, v.Sil);
            Apply(d.VisemePP, d.VisemePPMultiplier, v.PP);
            Apply(d.VisemeFF, d.VisemeFFMultiplier, v.FF);
            Apply(d.VisemeTH, d.VisemeTHMultiplier, v.TH);
            Apply(d.VisemeDD, d.VisemeDDMultiplier, v.DD);
            Apply(d.VisemeKK, d.VisemeKKMultiplier, v.KK);
            Apply(d.VisemeCH, d.VisemeCHMultiplier, v.CH);
            Apply(d.VisemeSS, d.VisemeSSMultiplier, v.SS);
            Apply(d.VisemeNN, d.VisemeNNMultiplier, v.NN);
            Apply(d.VisemeRR, d.VisemeRRMultiplier, v.RR);
            Apply(d.VisemeAA, d.VisemeAAMultiplier, v.AA);
            Apply(d.VisemeE, d.VisemeEMultiplier, v.E);
            Apply(d.VisemeIH, d.VisemeIHMultiplier, v.IH);
            Apply(d.VisemeOH, d.VisemeOHMultiplier, v.OH);
            Apply(d.VisemeOU, d.VisemeOUMultiplier, v.OU);
        }

        /// <summary>
        /// Both slots are written on every call. Apply clamps each to 0..1, so for value 0.4 the
        /// positive slot gets 0.4 times its multiplier and the negative slot gets clamp01(-0.4 ×
        /// multiplier) = 0. This clears the inactive side instead of leaving a stale weight.
        /// </summary>
        private static void ApplySigned(
            Il2CppValueField<int> positive,
            Il2CppValueField<float> positiveMultiplier,
            Il2CppValueField<int> negative,
            Il2CppValueField<float> negativeMultiplier,
            float value)
        {
            Apply(positive, positiveMultiplier, value);
            Apply(negative, negativeMultiplier, -value);
        }

        /// <summary>
        /// Every slot write goes through here; index holds the blend shape index stored on the
        /// descriptor.
        /// </summary>
        private static void Apply(Il2CppValueField<int> index, Il2CppValueField<float> multiplier, float trackingValue)
        {
            int shapeIndex = index.Value;
            // A negative or too-large index means the slot has no usable shape on this mesh, so it
            // is skipped without error.
            if (shapeIndex < 0 || shapeIndex >= blendShapeCount)
                return;
            // A NaN reading is turned into 0, so it writes weight 0 instead of reaching the clamp
            // below.
            if (float.IsNaN(trackingValue))
                trackingValue = 0f;
            float clampedMultiplier = Mathf.Clamp(multiplier.Value, MinMultiplier, MaxMultiplier);
            // The weight is clamp01(input × multiplier) × 100. Input 0.7 with multiplier 1.5 gives
            // 1.05, clamped to 1 and written as 100; input 0.4 with multiplier 0.5 gives 20.
            renderer.SetBlendShapeWeight(shapeIndex, Mathf.Clamp01(trackingValue * clampedMultiplier) * 100f);
        }

        /// <summary>
        /// Maps a diameter into the eye data's dilation range: with MinDilation 2 and MaxDilation
        /// 8, a 5 mm pupil gives (5 - 2) / 6 = 0.5. Diameters outside the range give values below 0
        /// or above 1, which Apply clamps later.
        /// </summary>
        private static float NormalizePupil(EyeData eye, float diameterMm)
        {
            float range = eye.MaxDilation - eye.MinDilation;
            // Written as !(range > 0) so that a NaN range, as well as a zero or inverted one,
            // returns 0 instead of dividing.
            if (!(range > 0f))
                return 0f;
            return (diameterMm - eye.MinDilation) / range;
        }

        /// <summary>
        /// Pupil size relative to NeutralPupilMm, clamped to -1..1: 2.5 mm gives -0.5, 5 mm gives
        /// 0, and 10 mm or more gives 1.
        /// </summary>
        private static float PupilWeight(float diameterMm)
        {
            // A non-finite or non-positive diameter gives 0, so neither dilation nor constrict is
            // driven without a valid reading.
            if (!float.IsFinite(diameterMm) || diameterMm <= 0f)
                return 0f;
            return Mathf.Clamp(diameterMm / NeutralPupilMm - 1f, -1f, 1f);
        }
    }
}
