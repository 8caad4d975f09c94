/*
 * Holds one frame of face expression weights as plain public float fields, one per expression,
 * most of them split into separate right and left values. Callers write and read the fields
 * directly, and nothing here clamps or checks them. Reset zeroes every field, which leaves an
 * object in the same state as a new one, since float fields start at 0. A few expressions, such as
 * JawOpen, MouthClosed or TongueOut, have a single value with no side.
 */
namespace EyeTracking.Data;

/// <summary>
/// This is a mutable reference type, so every holder of the same instance sees writes at once; a
/// reader that needs a stable frame has to copy the values itself.
/// </summary>
public class FaceData
{
    /// <summary>
    /// Eye squint and widen amounts, one per side; gaze, pupil size and openness live in
    /// SingleEyeData instead.
    /// </summary>
    public float EyeSquintRight;
    public float EyeSquintLeft;
    public float EyeWideRight;
    public float EyeWideLeft;
    /// <summary>
    /// Brow shapes (pinch, lowering, inner raise and outer raise), each with its own right and left
    /// field.
    /// </summary>
    public float BrowPinchRight;
    public float BrowPinchLeft;
    public float BrowLowererRight;
    public float BrowLowererLeft;
    public float BrowInnerUpRight;
    public float BrowInnerUpLeft;
    public float BrowOuterUpRight;
    public float BrowOuterUpLeft;
    /// <summary>
    /// Nostril and cheek shapes, each split by side.
    /// </summary>
    public float NasalDilationRight;
    public float NasalDilationLeft;
    public float NasalConstrictRight;
    public float NasalConstrictLeft;
    public float CheekSquintRight;
    public float CheekSquintLeft;
    public float CheekPuffRight;
    public float CheekPuffLeft;
    public float CheekSuckRight;
    public float CheekSuckLeft;
    /// <summary>
    /// JawOpen, JawForward, JawBackward, JawClench and JawMandibleRaise are single values, while
    /// sideways motion uses two separate fields, JawRight and JawLeft, rather than one signed
    /// value.
    /// </summary>
    public float JawOpen;
    public float JawRight;
    public float JawLeft;
    public float JawForward;
    public float JawBackward;
    public float JawClench;
    public float JawMandibleRaise;
    /// <summary>
    /// MouthClosed is a single value; the lip suck, funnel and pucker fields that follow are split
    /// by upper or lower lip and by side.
    /// </summary>
    public float MouthClosed;
    public float LipSuckUpperRight;
    public float LipSuckUpperLeft;
    public float LipSuckLowerRight;
    public float LipSuckLowerLeft;
    public float LipSuckCornerRight;
    public float LipSuckCornerLeft;
    public float LipFunnelUpperRight;
    public float LipFunnelUpperLeft;
    public float LipFunnelLowerRight;
    public float LipFunnelLowerLeft;
    public float LipPuckerUpperRight;
    public float LipPuckerUpperLeft;
    public float LipPuckerLowerRight;
    public float LipPuckerLowerLeft;
    public float MouthUpperUpRight;
    public float MouthUpperUpLeft;
    public float MouthUpperDeepenRight;
    public float MouthUpperDeepenLeft;
    public float NoseSneerRight;
    public float NoseSneerLeft;
    public float MouthLowerDownRight;
    public float MouthLowerDownLeft;
    public float MouthUpperRight;
    public float MouthUpperLeft;
    public float MouthLowerRight;
    public float MouthLowerLeft;
    public float MouthCornerPullRight;
    public float MouthCornerPullLeft;
    public float MouthCornerSlantRight;
    public float MouthCornerSlantLeft;
    public float MouthFrownRight;
    public float MouthFrownLeft;
    public float MouthStretchRight;
    public float MouthStretchLeft;
    public float MouthDimpleRight;
    public float MouthDimpleLeft;
    /// <summary>
    /// The raiser values are split by upper and lower lip, not by side.
    /// </summary>
    public float MouthRaiserUpper;
    public float MouthRaiserLower;
    public float MouthPressRight;
    public float MouthPressLeft;
    public float MouthTightenerRight;
    public float MouthTightenerLeft;
    /// <summary>
    /// Tongue shapes are all single values except the twist, which has a right and a left field.
    /// </summary>
    public float TongueOut;
    public float TongueUp;
    public float TongueDown;
    public float TongueRight;
    public float TongueLeft;
    public float TongueRoll;
    public float TongueBendDown;
    public float TongueCurlUp;
    public float TongueSquish;
    public float TongueFlat;
    public float TongueTwistRight;
    public float TongueTwistLeft;
    /// <summary>
    /// Only neck flex is split by side here.
    /// </summary>
    public float SoftPalateClose;
    public float ThroatSwallow;
    public float NeckFlexRight;
    public float NeckFlexLeft;

    /// <summary>
    /// Assigns 0 to every field, one line per field, in the same order as the declarations. A field
    /// added above without a matching line here keeps its old value across a Reset.
    /// </summary>
    public void Reset()
    {
        EyeSquintRight = 0;
        EyeSquintLeft = 0;
        EyeWideRight = 0;
        EyeWideLeft = 0;
        BrowPinchRight = 0;
        BrowPinchLeft = 0;
        BrowLowererRight = 0;
        BrowLowererLeft = 0;
        BrowInnerUpRight = 0;
        BrowInnerUpLeft = 0;
        BrowOuterUpRight = 0;
        BrowOuterUpLeft = 0;
        NasalDilationRight = 0;
        NasalDilationLeft = 0;
        NasalConstrictRight = 0;
        NasalConstrictLeft = 0;
        CheekSquintRight = 0;
        CheekSquintLeft = 0;
        CheekPuffRight = 0;
        CheekPuffLeft = 0;
        CheekSuckRight = 0;
        CheekSuckLeft = 0;
        JawOpen = 0;
        JawRight = 0;
        JawLeft = 0;
        JawForward = 0;
        JawBackward = 0;
        JawClench = 0;
        JawMandibleRaise = 0;
        MouthClosed = 0;
        LipSuckUpperRight = 0;
        LipSuckUpperLeft = 0;
        LipSuckLowerRight = 0;
        LipSuckLowerLeft = 0;
        LipSuckCornerRight = 0;
        LipSuckCornerLeft = 0;
        LipFunnelUpperRight = 0;
        LipFunnelUpperLeft = 0;
        LipFunnelLowerRight = 0;
        LipFunnelLowerLeft = 0;
        LipPuckerUpperRight = 0;
        LipPuckerUpperLeft = 0;
        LipPuckerLowerRight = 0;
        LipPuckerLowerLeft = 0;
        MouthUpperUpRight = 0;
        MouthUpperUpLeft = 0;
        MouthUpperDeepenRight = 0;
        MouthUpperDeepenLeft = 0;
        NoseSneerRight = 0;
        NoseSneerLeft = 0;
        MouthLowerDownRight = 0;
        MouthLowerDownLeft = 0;
        MouthUpperRight = 0;
        MouthUpperLeft = 0;
        MouthLowerRight = 0;
        MouthLowerLeft = 0;
        MouthCornerPullRight = 0;
        MouthCornerPullLeft = 0;
        MouthCornerSlantRight = 0;
        MouthCornerSlantLeft = 0;
        MouthFrownRight = 0;
        MouthFrownLeft = 0;
        MouthStretchRight = 0;
        MouthStretchLeft = 0;
        MouthDimpleRight = 0;
        MouthDimpleLeft = 0;
        MouthRaiserUpper = 0;
        MouthRaiserLower = 0;
        MouthPressRight = 0;
        MouthPressLeft = 0;
        MouthTightenerRight = 0;
        MouthTightenerLeft = 0;
        TongueOut = 0;
        TongueUp = 0;
        TongueDown = 0;
        TongueRight = 0;
        TongueLeft = 0;
        TongueRoll = 0;
        TongueBendDown = 0;
        TongueCurlUp = 0;
        TongueSquish = 0;
        TongueFlat = 0;
        TongueTwistRight = 0;
        TongueTwistLeft = 0;
        SoftPalateClose = 0;
        ThroatSwallow = 0;
        NeckFlexRight = 0;
        NeckFlexLeft = 0;
    }
}
