/*
 * A Unity component, registered with the IL2CPP runtime, that holds per-avatar face and eye
 * expression settings as plain data with no behaviour of its own. Each tracked expression gets an
 * integer field that selects its blend shape on the referenced skinned mesh. A second list gives
 * each expression a float field with the same name plus the suffix Multiplier, in the same order
 * as the first list. Other code reads and writes these fields; this class neither validates them
 * nor reacts when they change. Every value the native side must hold is kept in an Il2CppInterop
 * field wrapper, while the auto-mapping flag stays an ordinary managed member.
 */
using MelonLoader;
using UnityEngine;
using Il2CppInterop.Runtime.InteropTypes.Fields;
namespace EyeTracking.EyeTrackingSDK
{
    /// <summary>
    /// MelonLoader registers this type with the IL2CPP runtime when the mod loads, so it can sit on
    /// game objects like a native component. For the same reason, every value stored on the native
    /// object is declared through an Il2CppInterop field wrapper rather than as an ordinary C#
    /// field.
    /// </summary>
    [RegisterTypeInIl2Cpp]
    public class AvatarExpressionDescriptor : MonoBehaviour
    {
        /// <summary>
        /// The mesh that the integer fields below index into. The wrapper keeps the reference in a
        /// field of the native object rather than in the managed wrapper. Nothing in this class
        /// checks it for null, and nothing checks any index against this mesh's blend shape count,
        /// so a stale or out-of-range index is stored as given.
        /// </summary>
        public Il2CppReferenceField<SkinnedMeshRenderer> skinnedMeshRenderer;

        /// <summary>
        /// Eye entries come both per side, such as EyeBlinkRight and EyeBlinkLeft, and as a single
        /// value, such as EyeClosed. They are independent fields, and nothing here derives one from
        /// another, so each must be set on its own. A freshly created component holds 0 in every
        /// index. That value also names the mesh's first blend shape, and this class has no
        /// separate value meaning unmapped.
        /// </summary>
        public Il2CppValueField<int> EyeBlinkRight;
        public Il2CppValueField<int> EyeBlinkLeft;
        public Il2CppValueField<int> EyeClosed;
        public Il2CppValueField<int> EyeSquintRight;
        public Il2CppValueField<int> EyeSquintLeft;
        public Il2CppValueField<int> EyeSquint;
        public Il2CppValueField<int> EyeWideRight;
        public Il2CppValueField<int> EyeWideLeft;
        public Il2CppValueField<int> EyeWide;
        /// <summary>
        /// The pupil entries follow the same pattern: a right and a left field, then one for both.
        /// Each has its own storage.
        /// </summary>
        public Il2CppValueField<int> PupilDilationRight;
        public Il2CppValueField<int> PupilDilationLeft;
        public Il2CppValueField<int> PupilDilation;
        /// <summary>
        /// Gaze is split into four directions per eye, right eye first: out, in, up, then down. A
        /// direction and its opposite are separate fields, so each can point at a different blend
        /// shape or be left alone.
        /// </summary>
        public Il2CppValueField<int> EyeLookOutRight;
        public Il2CppValueField<int> EyeLookInRight;
        public Il2CppValueField<int> EyeLookUpRight;
        public Il2CppValueField<int> EyeLookDownRight;
        public Il2CppValueField<int> EyeLookOutLeft;
        public Il2CppValueField<int> EyeLookInLeft;
        public Il2CppValueField<int> EyeLookUpLeft;
        public Il2CppValueField<int> EyeLookDownLeft;
        /// <summary>
        /// EyeClosedRight and EyeClosedLeft sit alongside EyeBlinkRight and EyeBlinkLeft but are
        /// distinct fields with their own storage. Setting one pair does not fill the other.
        /// </summary>
        public Il2CppValueField<int> EyeClosedRight;
        public Il2CppValueField<int> EyeClosedLeft;
        /// <summary>
        /// EyeDilation and EyeConstrict are kept apart from the PupilDilation entries above, with
        /// two per-eye fields each. Nothing links the two groups.
        /// </summary>
        public Il2CppValueField<int> EyeDilationRight;
        public Il2CppValueField<int> EyeDilationLeft;
        public Il2CppValueField<int> EyeConstrictRight;
        public Il2CppValueField<int> EyeConstrictLeft;

        /// <summary>
        /// Brow, nose, nasal and cheek entries come in right and left pairs, and each side is
        /// mapped independently. The unsided versions of some of these, such as NoseSneer and
        /// CheekSquint, are declared further down as separate fields.
        /// </summary>
        public Il2CppValueField<int> BrowPinchRight;
        public Il2CppValueField<int> BrowPinchLeft;
        public Il2CppValueField<int> BrowLowererRight;
        public Il2CppValueField<int> BrowLowererLeft;
        public Il2CppValueField<int> BrowInnerUpRight;
        public Il2CppValueField<int> BrowInnerUpLeft;
        public Il2CppValueField<int> BrowOuterUpRight;
        public Il2CppValueField<int> BrowOuterUpLeft;
        public Il2CppValueField<int> NoseSneerRight;
        public Il2CppValueField<int> NoseSneerLeft;
        public Il2CppValueField<int> NasalDilationRight;
        public Il2CppValueField<int> NasalDilationLeft;
        public Il2CppValueField<int> NasalConstrictRight;
        public Il2CppValueField<int> NasalConstrictLeft;
        public Il2CppValueField<int> CheekSquintRight;
        public Il2CppValueField<int> CheekSquintLeft;
        public Il2CppValueField<int> CheekPuffRight;
        public Il2CppValueField<int> CheekPuffLeft;
        public Il2CppValueField<int> CheekSuckRight;
        public Il2CppValueField<int> CheekSuckLeft;
        /// <summary>
        /// Jaw entries are single fields, except that right and left movement have their own
        /// fields. JawX and JawZ further down are a different, paired form of jaw movement with
        /// their own storage.
        /// </summary>
        public Il2CppValueField<int> JawOpen;
        public Il2CppValueField<int> JawRight;
        public Il2CppValueField<int> JawLeft;
        public Il2CppValueField<int> JawForward;
        public Il2CppValueField<int> JawBackward;
        public Il2CppValueField<int> JawClench;
        public Il2CppValueField<int> JawMandibleRaise;
        /// <summary>
        /// MouthClosed stands alone. The lip suck, funnel and pucker fields after it are split by
        /// upper or lower lip and by side, giving four fields per shape, plus two corner fields for
        /// lip suck.
        /// </summary>
        public Il2CppValueField<int> MouthClosed;
        public Il2CppValueField<int> LipSuckUpperRight;
        public Il2CppValueField<int> LipSuckUpperLeft;
        public Il2CppValueField<int> LipSuckLowerRight;
        public Il2CppValueField<int> LipSuckLowerLeft;
        public Il2CppValueField<int> LipSuckCornerRight;
        public Il2CppValueField<int> LipSuckCornerLeft;
        public Il2CppValueField<int> LipFunnelUpperRight;
        public Il2CppValueField<int> LipFunnelUpperLeft;
        public Il2CppValueField<int> LipFunnelLowerRight;
        public Il2CppValueField<int> LipFunnelLowerLeft;
        public Il2CppValueField<int> LipPuckerUpperRight;
        public Il2CppValueField<int> LipPuckerUpperLeft;
        public Il2CppValueField<int> LipPuckerLowerRight;
        public Il2CppValueField<int> LipPuckerLowerLeft;
        /// <summary>
        /// Mouth movement and shape entries come in right and left pairs, except for the upper and
        /// lower raiser pair. Every entry in this run has a matching multiplier with the same order
        /// in the second list.
        /// </summary>
        public Il2CppValueField<int> MouthUpperUpRight;
        public Il2CppValueField<int> MouthUpperUpLeft;
        public Il2CppValueField<int> MouthUpperDeepenRight;
        public Il2CppValueField<int> MouthUpperDeepenLeft;
        public Il2CppValueField<int> MouthLowerDownRight;
        public Il2CppValueField<int> MouthLowerDownLeft;
        public Il2CppValueField<int> MouthUpperRight;
        public Il2CppValueField<int> MouthUpperLeft;
        public Il2CppValueField<int> MouthLowerRight;
        public Il2CppValueField<int> MouthLowerLeft;
        public Il2CppValueField<int> MouthCornerPullRight;
        public Il2CppValueField<int> MouthCornerPullLeft;
        public Il2CppValueField<int> MouthCornerSlantRight;
        public Il2CppValueField<int> MouthCornerSlantLeft;
        public Il2CppValueField<int> MouthFrownRight;
        public Il2CppValueField<int> MouthFrownLeft;
        public Il2CppValueField<int> MouthStretchRight;
        public Il2CppValueField<int> MouthStretchLeft;
        public Il2CppValueField<int> MouthDimpleRight;
        public Il2CppValueField<int> MouthDimpleLeft;
        public Il2CppValueField<int> MouthRaiserUpper;
        public Il2CppValueField<int> MouthRaiserLower;
        public Il2CppValueField<int> MouthPressRight;
        public Il2CppValueField<int> MouthPressLeft;
        public Il2CppValueField<int> MouthTightenerRight;
        public Il2CppValueField<int> MouthTightenerLeft;
        /// <summary>
        /// Tongue entries are single fields, except the two twist directions. They are followed by
        /// soft palate, throat and neck entries, the last being a right and left pair.
        /// </summary>
        public Il2CppValueField<int> TongueOut;
        public Il2CppValueField<int> TongueUp;
        public Il2CppValueField<int> TongueDown;
        public Il2CppValueField<int> TongueRight;
        public Il2CppValueField<int> TongueLeft;
        public Il2CppValueField<int> TongueRoll;
        public Il2CppValueField<int> TongueBendDown;
        public Il2CppValueField<int> TongueCurlUp;
        public Il2CppValueField<int> TongueSquish;
        public Il2CppValueField<int> TongueFlat;
        public Il2CppValueField<int> TongueTwistRight;
        public Il2CppValueField<int> TongueTwistLeft;
        public Il2CppValueField<int> SoftPalateClose;
        public Il2CppValueField<int> ThroatSwallow;
        public Il2CppValueField<int> NeckFlexRight;
        public Il2CppValueField<int> NeckFlexLeft;

        /// <summary>
        /// From here on the list holds unsided and combined entries as well as further sided ones.
        /// Many of these overlap in meaning with sided fields above, but each is separate storage
        /// with its own multiplier.
        /// </summary>
        public Il2CppValueField<int> BrowUpRight;
        public Il2CppValueField<int> BrowUpLeft;
        public Il2CppValueField<int> BrowDownRight;
        public Il2CppValueField<int> BrowDownLeft;
        public Il2CppValueField<int> MouthSmileRight;
        public Il2CppValueField<int> MouthSmileLeft;
        public Il2CppValueField<int> MouthSadRight;
        public Il2CppValueField<int> MouthSadLeft;
        public Il2CppValueField<int> BrowUp;
        public Il2CppValueField<int> BrowDown;
        public Il2CppValueField<int> BrowInnerUp;
        public Il2CppValueField<int> BrowOuterUp;
        /// <summary>
        /// Names ending in _Pos and _Neg come in pairs, and each half has its own index and its own
        /// multiplier. One half can therefore be mapped without the other, and the two halves can
        /// point at different blend shapes.
        /// </summary>
        public Il2CppValueField<int> BrowExpressionRight_Pos;
        public Il2CppValueField<int> BrowExpressionRight_Neg;
        public Il2CppValueField<int> BrowExpressionLeft_Pos;
        public Il2CppValueField<int> BrowExpressionLeft_Neg;
        public Il2CppValueField<int> BrowExpression_Pos;
        public Il2CppValueField<int> BrowExpression_Neg;
        /// <summary>
        /// These unsided nose and cheek fields are separate from the per-side NoseSneerRight and
        /// CheekSquintRight entries above; nothing copies between them.
        /// </summary>
        public Il2CppValueField<int> NoseSneer;
        public Il2CppValueField<int> CheekSquint;
        public Il2CppValueField<int> CheekSuck;
        public Il2CppValueField<int> CheekPuffSuckRight_Pos;
        public Il2CppValueField<int> CheekPuffSuckRight_Neg;
        public Il2CppValueField<int> CheekPuffSuckLeft_Pos;
        public Il2CppValueField<int> CheekPuffSuckLeft_Neg;
        public Il2CppValueField<int> CheekPuffSuck_Pos;
        public Il2CppValueField<int> CheekPuffSuck_Neg;
        /// <summary>
        /// Jaw axis pairs: JawX and JawZ each split into _Pos and _Neg halves, independent of the
        /// JawRight, JawLeft, JawForward and JawBackward fields above.
        /// </summary>
        public Il2CppValueField<int> JawX_Pos;
        public Il2CppValueField<int> JawX_Neg;
        public Il2CppValueField<int> JawZ_Pos;
        public Il2CppValueField<int> JawZ_Neg;
        /// <summary>
        /// Unsided and per-lip versions of the suck, funnel and pucker entries come first, then one
        /// field covering both lips. LipPuckerRight and LipPuckerLeft here sit beside the four-way
        /// split fields above rather than replacing them.
        /// </summary>
        public Il2CppValueField<int> LipSuckUpper;
        public Il2CppValueField<int> LipSuckLower;
        public Il2CppValueField<int> LipSuck;
        public Il2CppValueField<int> LipFunnelUpper;
        public Il2CppValueField<int> LipFunnelLower;
        public Il2CppValueField<int> LipFunnel;
        public Il2CppValueField<int> LipPuckerUpper;
        public Il2CppValueField<int> LipPuckerLower;
        public Il2CppValueField<int> LipPuckerRight;
        public Il2CppValueField<int> LipPuckerLeft;
        public Il2CppValueField<int> LipPucker;
        /// <summary>
        /// Lip suck and funnel combined as _Pos and _Neg pairs, first per lip, then per lip and
        /// side. That gives six pairs and twelve fields in this run, each with its own multiplier
        /// in the second list.
        /// </summary>
        public Il2CppValueField<int> LipSuckFunnelUpper_Pos;
        public Il2CppValueField<int> LipSuckFunnelUpper_Neg;
        public Il2CppValueField<int> LipSuckFunnelLower_Pos;
        public Il2CppValueField<int> LipSuckFunnelLower_Neg;
        public Il2CppValueField<int> LipSuckFunnelUpperRight_Pos;
        public Il2CppValueField<int> LipSuckFunnelUpperRight_Neg;
        public Il2CppValueField<int> LipSuckFunnelUpperLeft_Pos;
        public Il2CppValueField<int> LipSuckFunnelUpperLeft_Neg;
        public Il2CppValueField<int> LipSuckFunnelLowerRight_Pos;
        public Il2CppValueField<int> LipSuckFunnelLowerRight_Neg;
        public Il2CppValueField<int> LipSuckFunnelLowerLeft_Pos;
        public Il2CppValueField<int> LipSuckFunnelLowerLeft_Neg;
        /// <summary>
        /// Mouth axis pairs for the whole mouth, then for the upper and lower lip, each split into
        /// _Pos and _Neg halves.
        /// </summary>
        public Il2CppValueField<int> MouthX_Pos;
        public Il2CppValueField<int> MouthX_Neg;
        public Il2CppValueField<int> MouthUpperX_Pos;
        public Il2CppValueField<int> MouthUpperX_Neg;
        public Il2CppValueField<int> MouthLowerX_Pos;
        public Il2CppValueField<int> MouthLowerX_Neg;
        /// <summary>
        /// Unsided mouth entries, separate from the sided ones declared earlier with the same
        /// stems, such as MouthStretchRight and MouthStretchLeft.
        /// </summary>
        public Il2CppValueField<int> MouthUpperUp;
        public Il2CppValueField<int> MouthLowerDown;
        public Il2CppValueField<int> MouthOpen;
        public Il2CppValueField<int> MouthStretch;
        public Il2CppValueField<int> MouthTightener;
        public Il2CppValueField<int> MouthPress;
        public Il2CppValueField<int> MouthDimple;
        /// <summary>
        /// Each combined mouth entry appears as an unsided pair, then right and left pairs, all
        /// split into _Pos and _Neg. The exception is MouthCornerY, whose right and left pairs come
        /// before the unsided one.
        /// </summary>
        public Il2CppValueField<int> MouthTightenerStretch_Pos;
        public Il2CppValueField<int> MouthTightenerStretch_Neg;
        public Il2CppValueField<int> MouthTightenerStretchRight_Pos;
        public Il2CppValueField<int> MouthTightenerStretchRight_Neg;
        public Il2CppValueField<int> MouthTightenerStretchLeft_Pos;
        public Il2CppValueField<int> MouthTightenerStretchLeft_Neg;
        public Il2CppValueField<int> MouthCornerYRight_Pos;
        public Il2CppValueField<int> MouthCornerYRight_Neg;
        public Il2CppValueField<int> MouthCornerYLeft_Pos;
        public Il2CppValueField<int> MouthCornerYLeft_Neg;
        public Il2CppValueField<int> MouthCornerY_Pos;
        public Il2CppValueField<int> MouthCornerY_Neg;
        /// <summary>
        /// SmileFrown and SmileSad follow the same layout: right, left, then unsided, each as a
        /// _Pos and _Neg pair. They are independent of MouthSmileRight, MouthSadRight and
        /// MouthFrownRight declared earlier.
        /// </summary>
        public Il2CppValueField<int> SmileFrownRight_Pos;
        public Il2CppValueField<int> SmileFrownRight_Neg;
        public Il2CppValueField<int> SmileFrownLeft_Pos;
        public Il2CppValueField<int> SmileFrownLeft_Neg;
        public Il2CppValueField<int> SmileFrown_Pos;
        public Il2CppValueField<int> SmileFrown_Neg;
        public Il2CppValueField<int> SmileSadRight_Pos;
        public Il2CppValueField<int> SmileSadRight_Neg;
        public Il2CppValueField<int> SmileSadLeft_Pos;
        public Il2CppValueField<int> SmileSadLeft_Neg;
        public Il2CppValueField<int> SmileSad_Pos;
        public Il2CppValueField<int> SmileSad_Neg;
        /// <summary>
        /// Tongue axis and shape pairs, each split into _Pos and _Neg. They are stored apart from
        /// the single tongue entries such as TongueUp and TongueDown.
        /// </summary>
        public Il2CppValueField<int> TongueX_Pos;
        public Il2CppValueField<int> TongueX_Neg;
        public Il2CppValueField<int> TongueY_Pos;
        public Il2CppValueField<int> TongueY_Neg;
        public Il2CppValueField<int> TongueArchY_Pos;
        public Il2CppValueField<int> TongueArchY_Neg;
        public Il2CppValueField<int> TongueShape_Pos;
        public Il2CppValueField<int> TongueShape_Neg;
        /// <summary>
        /// Fifteen viseme entries, one per mouth shape named in the suffix. They end the index
        /// list, and the multiplier list ends with them in the same order.
        /// </summary>
        public Il2CppValueField<int> VisemeSil;
        public Il2CppValueField<int> VisemePP;
        public Il2CppValueField<int> VisemeFF;
        public Il2CppValueField<int> VisemeTH;
        public Il2CppValueField<int> VisemeDD;
        public Il2CppValueField<int> VisemeKK;
        public Il2CppValueField<int> VisemeCH;
        public Il2CppValueField<int> VisemeSS;
        public Il2CppValueField<int> VisemeNN;
        public Il2CppValueField<int> VisemeRR;
        public Il2CppValueField<int> VisemeAA;
        public Il2CppValueField<int> VisemeE;
        public Il2CppValueField<int> VisemeIH;
        public Il2CppValueField<int> VisemeOH;
        public Il2CppValueField<int> VisemeOU;



        /// <summary>
        /// The multiplier list repeats the index list entry for entry and in the same order, each
        /// name being the index field's name plus Multiplier. Adding, removing or renaming an
        /// expression means changing both fields so the pairing by name stays intact. Nothing here
        /// bounds the values: zero, negative numbers and values above one are stored as given, and
        /// a fresh component holds 0.0 in each.
        /// </summary>
        public Il2CppValueField<float> EyeBlinkRightMultiplier;
        public Il2CppValueField<float> EyeBlinkLeftMultiplier;
        public Il2CppValueField<float> EyeClosedMultiplier;
        public Il2CppValueField<float> EyeSquintRightMultiplier;
        public Il2CppValueField<float> EyeSquintLeftMultiplier;
        public Il2CppValueField<float> EyeSquintMultiplier;
        public Il2CppValueField<float> EyeWideRightMultiplier;
        public Il2CppValueField<float> EyeWideLeftMultiplier;
        public Il2CppValueField<float> EyeWideMultiplier;
        public Il2CppValueField<float> PupilDilationRightMultiplier;
        public Il2CppValueField<float> PupilDilationLeftMultiplier;
        public Il2CppValueField<float> PupilDilationMultiplier;
        public Il2CppValueField<float> EyeLookOutRightMultiplier;
        public Il2CppValueField<float> EyeLookInRightMultiplier;
        public Il2CppValueField<float> EyeLookUpRightMultiplier;
        public Il2CppValueField<float> EyeLookDownRightMultiplier;
        public Il2CppValueField<float> EyeLookOutLeftMultiplier;
        public Il2CppValueField<float> EyeLookInLeftMultiplier;
        public Il2CppValueField<float> EyeLookUpLeftMultiplier;
        public Il2CppValueField<float> EyeLookDownLeftMultiplier;
        /// <summary>
        /// EyeClosedRightMultiplier and EyeClosedLeftMultiplier belong to the EyeClosedRight and
        /// EyeClosedLeft indices, not to EyeBlinkRight and EyeBlinkLeft. Each index has exactly one
        /// multiplier, matched by name.
        /// </summary>
        public Il2CppValueField<float> EyeClosedRightMultiplier;
        public Il2CppValueField<float> EyeClosedLeftMultiplier;
        public Il2CppValueField<float> EyeDilationRightMultiplier;
        public Il2CppValueField<float> EyeDilationLeftMultiplier;
        public Il2CppValueField<float> EyeConstrictRightMultiplier;
        public Il2CppValueField<float> EyeConstrictLeftMultiplier;

        /// <summary>
        /// Multipliers for the brow-to-neck index run, in the same order. A side's multiplier
        /// applies only to that side's index.
        /// </summary>
        public Il2CppValueField<float> BrowPinchRightMultiplier;
        public Il2CppValueField<float> BrowPinchLeftMultiplier;
        public Il2CppValueField<float> BrowLowererRightMultiplier;
        public Il2CppValueField<float> BrowLowererLeftMultiplier;
        public Il2CppValueField<float> BrowInnerUpRightMultiplier;
        public Il2CppValueField<float> BrowInnerUpLeftMultiplier;
        public Il2CppValueField<float> BrowOuterUpRightMultiplier;
        public Il2CppValueField<float> BrowOuterUpLeftMultiplier;
        public Il2CppValueField<float> NoseSneerRightMultiplier;
        public Il2CppValueField<float> NoseSneerLeftMultiplier;
        public Il2CppValueField<float> NasalDilationRightMultiplier;
        public Il2CppValueField<float> NasalDilationLeftMultiplier;
        public Il2CppValueField<float> NasalConstrictRightMultiplier;
        public Il2CppValueField<float> NasalConstrictLeftMultiplier;
        public Il2CppValueField<float> CheekSquintRightMultiplier;
        public Il2CppValueField<float> CheekSquintLeftMultiplier;
        public Il2CppValueField<float> CheekPuffRightMultiplier;
        public Il2CppValueField<float> CheekPuffLeftMultiplier;
        public Il2CppValueField<float> CheekSuckRightMultiplier;
        public Il2CppValueField<float> CheekSuckLeftMultiplier;
        public Il2CppValueField<float> JawOpenMultiplier;
        public Il2CppValueField<float> JawRightMultiplier;
        public Il2CppValueField<float> JawLeftMultiplier;
        public Il2CppValueField<float> JawForwardMultiplier;
        public Il2CppValueField<float> JawBackwardMultiplier;
        public Il2CppValueField<float> JawClenchMultiplier;
        public Il2CppValueField<float> JawMandibleRaiseMultiplier;
        public Il2CppValueField<float> MouthClosedMultiplier;
        public Il2CppValueField<float> LipSuckUpperRightMultiplier;
        public Il2CppValueField<float> LipSuckUpperLeftMultiplier;
        public Il2CppValueField<float> LipSuckLowerRightMultiplier;
        public Il2CppValueField<float> LipSuckLowerLeftMultiplier;
        public Il2CppValueField<float> LipSuckCornerRightMultiplier;
        public Il2CppValueField<float> LipSuckCornerLeftMultiplier;
        public Il2CppValueField<float> LipFunnelUpperRightMultiplier;
        public Il2CppValueField<float> LipFunnelUpperLeftMultiplier;
        public Il2CppValueField<float> LipFunnelLowerRightMultiplier;
        public Il2CppValueField<float> LipFunnelLowerLeftMultiplier;
        public Il2CppValueField<float> LipPuckerUpperRightMultiplier;
        public Il2CppValueField<float> LipPuckerUpperLeftMultiplier;
        public Il2CppValueField<float> LipPuckerLowerRightMultiplier;
        public Il2CppValueField<float> LipPuckerLowerLeftMultiplier;
        public Il2CppValueField<float> MouthUpperUpRightMultiplier;
        public Il2CppValueField<float> MouthUpperUpLeftMultiplier;
        public Il2CppValueField<float> MouthUpperDeepenRightMultiplier;
        public Il2CppValueField<float> MouthUpperDeepenLeftMultiplier;
        public Il2CppValueField<float> MouthLowerDownRightMultiplier;
        public Il2CppValueField<float> MouthLowerDownLeftMultiplier;
        public Il2CppValueField<float> MouthUpperRightMultiplier;
        public Il2CppValueField<float> MouthUpperLeftMultiplier;
        public Il2CppValueField<float> MouthLowerRightMultiplier;
        public Il2CppValueField<float> MouthLowerLeftMultiplier;
        public Il2CppValueField<float> MouthCornerPullRightMultiplier;
        public Il2CppValueField<float> MouthCornerPullLeftMultiplier;
        public Il2CppValueField<float> MouthCornerSlantRightMultiplier;
        public Il2CppValueField<float> MouthCornerSlantLeftMultiplier;
        public Il2CppValueField<float> MouthFrownRightMultiplier;
        public Il2CppValueField<float> MouthFrownLeftMultiplier;
        public Il2CppValueField<float> MouthStretchRightMultiplier;
        public Il2CppValueField<float> MouthStretchLeftMultiplier;
        public Il2CppValueField<float> MouthDimpleRightMultiplier;
        public Il2CppValueField<float> MouthDimpleLeftMultiplier;
        public Il2CppValueField<float> MouthRaiserUpperMultiplier;
        public Il2CppValueField<float> MouthRaiserLowerMultiplier;
        public Il2CppValueField<float> MouthPressRightMultiplier;
        public Il2CppValueField<float> MouthPressLeftMultiplier;
        public Il2CppValueField<float> MouthTightenerRightMultiplier;
        public Il2CppValueField<float> MouthTightenerLeftMultiplier;
        public Il2CppValueField<float> TongueOutMultiplier;
        public Il2CppValueField<float> TongueUpMultiplier;
        public Il2CppValueField<float> TongueDownMultiplier;
        public Il2CppValueField<float> TongueRightMultiplier;
        public Il2CppValueField<float> TongueLeftMultiplier;
        public Il2CppValueField<float> TongueRollMultiplier;
        public Il2CppValueField<float> TongueBendDownMultiplier;
        public Il2CppValueField<float> TongueCurlUpMultiplier;
        public Il2CppValueField<float> TongueSquishMultiplier;
        public Il2CppValueField<float> TongueFlatMultiplier;
        public Il2CppValueField<float> TongueTwistRightMultiplier;
        public Il2CppValueField<float> TongueTwistLeftMultiplier;
        public Il2CppValueField<float> SoftPalateCloseMultiplier;
        public Il2CppValueField<float> ThroatSwallowMultiplier;
        public Il2CppValueField<float> NeckFlexRightMultiplier;
        public Il2CppValueField<float> NeckFlexLeftMultiplier;

        /// <summary>
        /// Multipliers for the unsided and combined entries start here, matching the second part of
        /// the index list.
        /// </summary>
        public Il2CppValueField<float> BrowUpRightMultiplier;
        public Il2CppValueField<float> BrowUpLeftMultiplier;
        public Il2CppValueField<float> BrowDownRightMultiplier;
        public Il2CppValueField<float> BrowDownLeftMultiplier;
        public Il2CppValueField<float> MouthSmileRightMultiplier;
        public Il2CppValueField<float> MouthSmileLeftMultiplier;
        public Il2CppValueField<float> MouthSadRightMultiplier;
        public Il2CppValueField<float> MouthSadLeftMultiplier;
        public Il2CppValueField<float> BrowUpMultiplier;
        public Il2CppValueField<float> BrowDownMultiplier;
        public Il2CppValueField<float> BrowInnerUpMultiplier;
        public Il2CppValueField<float> BrowOuterUpMultiplier;
        /// <summary>
        /// Each _Pos and _Neg half has its own multiplier, so the two halves of a pair can be
        /// scaled differently.
        /// </summary>
        public Il2CppValueField<float> BrowExpressionRight_PosMultiplier;
        public Il2CppValueField<float> BrowExpressionRight_NegMultiplier;
        public Il2CppValueField<float> BrowExpressionLeft_PosMultiplier;
        public Il2CppValueField<float> BrowExpressionLeft_NegMultiplier;
        public Il2CppValueField<float> BrowExpression_PosMultiplier;
        public Il2CppValueField<float> BrowExpression_NegMultiplier;
        public Il2CppValueField<float> NoseSneerMultiplier;
        public Il2CppValueField<float> CheekSquintMultiplier;
        public Il2CppValueField<float> CheekSuckMultiplier;
        public Il2CppValueField<float> CheekPuffSuckRight_PosMultiplier;
        public Il2CppValueField<float> CheekPuffSuckRight_NegMultiplier;
        public Il2CppValueField<float> CheekPuffSuckLeft_PosMultiplier;
        public Il2CppValueField<float> CheekPuffSuckLeft_NegMultiplier;
        public Il2CppValueField<float> CheekPuffSuck_PosMultiplier;
        public Il2CppValueField<float> CheekPuffSuck_NegMultiplier;
        public Il2CppValueField<float> JawX_PosMultiplier;
        public Il2CppValueField<float> JawX_NegMultiplier;
        public Il2CppValueField<float> JawZ_PosMultiplier;
        public Il2CppValueField<float> JawZ_NegMultiplier;
        public Il2CppValueField<float> LipSuckUpperMultiplier;
        public Il2CppValueField<float> LipSuckLowerMultiplier;
        public Il2CppValueField<float> LipSuckMultiplier;
        public Il2CppValueField<float> LipFunnelUpperMultiplier;
        public Il2CppValueField<float> LipFunnelLowerMultiplier;
        public Il2CppValueField<float> LipFunnelMultiplier;
        public Il2CppValueField<float> LipPuckerUpperMultiplier;
        public Il2CppValueField<float> LipPuckerLowerMultiplier;
        public Il2CppValueField<float> LipPuckerRightMultiplier;
        public Il2CppValueField<float> LipPuckerLeftMultiplier;
        public Il2CppValueField<float> LipPuckerMultiplier;
        public Il2CppValueField<float> LipSuckFunnelUpper_PosMultiplier;
        public Il2CppValueField<float> LipSuckFunnelUpper_NegMultiplier;
        public Il2CppValueField<float> LipSuckFunnelLower_PosMultiplier;
        public Il2CppValueField<float> LipSuckFunnelLower_NegMultiplier;
        public Il2CppValueField<float> LipSuckFunnelUpperRight_PosMultiplier;
        public Il2CppValueField<float> LipSuckFunnelUpperRight_NegMultiplier;
        public Il2CppValueField<float> LipSuckFunnelUpperLeft_PosMultiplier;
        public Il2CppValueField<float> LipSuckFunnelUpperLeft_NegMultiplier;
        public Il2CppValueField<float> LipSuckFunnelLowerRight_PosMultiplier;
        public Il2CppValueField<float> LipSuckFunnelLowerRight_NegMultiplier;
        public Il2CppValueField<float> LipSuckFunnelLowerLeft_PosMultiplier;
        public Il2CppValueField<float> LipSuckFunnelLowerLeft_NegMultiplier;
        public Il2CppValueField<float> MouthX_PosMultiplier;
        public Il2CppValueField<float> MouthX_NegMultiplier;
        public Il2CppValueField<float> MouthUpperX_PosMultiplier;
        public Il2CppValueField<float> MouthUpperX_NegMultiplier;
        public Il2CppValueField<float> MouthLowerX_PosMultiplier;
        public Il2CppValueField<float> MouthLowerX_NegMultiplier;
        public Il2CppValueField<float> MouthUpperUpMultiplier;
        public Il2CppValueField<float> MouthLowerDownMultiplier;
        public Il2CppValueField<float> MouthOpenMultiplier;
        public Il2CppValueField<float> MouthStretchMultiplier;
        public Il2CppValueField<float> MouthTightenerMultiplier;
        public Il2CppValueField<float> MouthPressMultiplier;
        public Il2CppValueField<float> MouthDimpleMultiplier;
        public Il2CppValueField<float> MouthTightenerStretch_PosMultiplier;
        public Il2CppValueField<float> MouthTightenerStretch_NegMultiplier;
        public Il2CppValueField<float> MouthTightenerStretchRight_PosMultiplier;
        public Il2CppValueField<float> MouthTightenerStretchRight_NegMultiplier;
        public Il2CppValueField<float> MouthTightenerStretchLeft_PosMultiplier;
        public Il2CppValueField<float> MouthTightenerStretchLeft_NegMultiplier;
        public Il2CppValueField<float> MouthCornerYRight_PosMultiplier;
        public Il2CppValueField<float> MouthCornerYRight_NegMultiplier;
        public Il2CppValueField<float> MouthCornerYLeft_PosMultiplier;
        public Il2CppValueField<float> MouthCornerYLeft_NegMultiplier;
        public Il2CppValueField<float> MouthCornerY_PosMultiplier;
        public Il2CppValueField<float> MouthCornerY_NegMultiplier;
        public Il2CppValueField<float> SmileFrownRight_PosMultiplier;
        public Il2CppValueField<float> SmileFrownRight_NegMultiplier;
        public Il2CppValueField<float> SmileFrownLeft_PosMultiplier;
        public Il2CppValueField<float> SmileFrownLeft_NegMultiplier;
        public Il2CppValueField<float> SmileFrown_PosMultiplier;
        public Il2CppValueField<float> SmileFrown_NegMultiplier;
        public Il2CppValueField<float> SmileSadRight_PosMultiplier;
        public Il2CppValueField<float> SmileSadRight_NegMultiplier;
        public Il2CppValueField<float> SmileSadLeft_PosMultiplier;
        public Il2CppValueField<float> SmileSadLeft_NegMultiplier;
        public Il2CppValueField<float> SmileSad_PosMultiplier;
        public Il2CppValueField<float> SmileSad_NegMultiplier;
        public Il2CppValueField<float> TongueX_PosMultiplier;
        public Il2CppValueField<float> TongueX_NegMultiplier;
        public Il2CppValueField<float> TongueY_PosMultiplier;
        public Il2CppValueField<float> TongueY_NegMultiplier;
        public Il2CppValueField<float> TongueArchY_PosMultiplier;
        public Il2CppValueField<float> TongueArchY_NegMultiplier;
        public Il2CppValueField<float> TongueShape_PosMultiplier;
        public Il2CppValueField<float> TongueShape_NegMultiplier;
        /// <summary>
        /// Viseme multipliers, one per viseme index, closing the multiplier list in the same order
        /// as the index list.
        /// </summary>
        public Il2CppValueField<float> VisemeSilMultiplier;
        public Il2CppValueField<float> VisemePPMultiplier;
        public Il2CppValueField<float> VisemeFFMultiplier;
        public Il2CppValueField<float> VisemeTHMultiplier;
        public Il2CppValueField<float> VisemeDDMultiplier;
        public Il2CppValueField<float> VisemeKKMultiplier;
        public Il2CppValueField<float> VisemeCHMultiplier;
        public Il2CppValueField<float> VisemeSSMultiplier;
        public Il2CppValueField<float> VisemeNNMultiplier;
        public Il2CppValueField<float> VisemeRRMultiplier;
        public Il2CppValueField<float> VisemeAAMultiplier;
        public Il2CppValueField<float> VisemeEMultiplier;
        public Il2CppValueField<float> VisemeIHMultiplier;
        public Il2CppValueField<float> VisemeOHMultiplier;
        public Il2CppValueField<float> VisemeOUMultiplier;

        /// <summary>
        /// An ordinary managed bool that starts false. Because it is internal, only code in this
        /// assembly can set it. Unlike the wrapper fields above, it lives in the managed wrapper
        /// object rather than in a field of the native component.
        /// </summary>
        internal bool isAutoMapped = false;

        /// <summary>
        /// Il2CppInterop needs this pointer constructor on injected types. When the native side
        /// creates the component, the managed wrapper is built around the existing native object's
        /// pointer, which is passed to the base. The constructor does no other setup, so all
        /// wrapped field values come from the native object.
        /// </summary>
        public AvatarExpressionDescriptor(System.IntPtr ptr) : base(ptr) { }
    }
}
