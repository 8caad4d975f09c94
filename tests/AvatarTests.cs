/*
 * Tests that set eye, face and viseme values on the shared Tracking data, run frames of a
 * ModSession and check what the mod writes: blend-shape weights on the session's avatar and
 * reflection renderers, and the gaze vector on the controller rig. Settings are changed between
 * frames by pressing BoneMenu elements. Other tests call BlendShapeName.Parse and
 * ExpressionAutoMapper.Map directly on avatars built outside any session. Descriptors come either
 * from Authored, on the session's avatar with its renderer bound, or from Descriptor, on a fresh
 * avatar whose child mesh has the shapes a test names.
 */
using BoneLib.BoneMenu;
using EyeTracking.EyeTrackingSDK;
using Example;
using Il2CppSLZ.Marrow;
using UnityEngine;
using UnityEngine.XR;
using Xunit;
using Avatar = Il2CppSLZ.VRMK.Avatar;

namespace EyeTracking.Tests;

public class AvatarTests
{
    /// <summary>
    /// Array.IndexOf gives -1 for a name not in ModSession.BlendShapes; the tests use the result
    /// both as a descriptor slot value and as an index on the session's avatar renderer.
    /// </summary>
    private static int Shape(string name) => Array.IndexOf(ModSession.BlendShapes, name);

    /// <summary>
    /// Looks the page up under the top-level Eye Tracking page and presses the named element; the
    /// tests press toggles in pairs to turn a setting off and back on.
    /// </summary>
    private static void Press(string page, string element)
        => ModSession.Element<Element>(ModSession.Page("Eye Tracking", page), element).Press();

    /// <summary>A descriptor authored on the session's avatar: nothing mapped, multipliers 1.</summary>
    private static AvatarExpressionDescriptor Authored(ModSession session)
    {
        var descriptor = session.Scene.Avatar.gameObject.AddComponent<AvatarExpressionDescriptor>();
        ExpressionAutoMapper.ResetSlots(descriptor);
        ExpressionAutoMapper.ResetMultipliers(descriptor);
        // Binds the renderer the tests read weights from, so slot values set later index the
        // session avatar's shapes.
        descriptor.skinnedMeshRenderer.Value = session.Scene.AvatarRenderer;
        return descriptor;
    }

    /// <summary>Turning eye tracking off for a frame clears the gaze and vergence that earlier frames kept.</summary>
    private static void ClearGaze(ModSession session)
    {
        Press("Eye Tracking", "Enabled");
        // The frame between the two presses runs with eye tracking off; without it both presses
        // would land before any frame ran.
        session.Frames();
        Press("Eye Tracking", "Enabled");
    }

    /// <summary>
    /// Builds an avatar outside the session: the descriptor sits on the parent and the renderer on
    /// a child named Body, whose blend shapes are the given names at indices 0, 1, 2 and on in
    /// argument order. Slots are reset but the renderer is not bound, so each test binds it or
    /// leaves that to the mapper.
    /// </summary>
    private static (AvatarExpressionDescriptor Descriptor, SkinnedMeshRenderer Renderer) Descriptor(params string[] names)
    {
        var avatar = new GameObject("Avatar");
        var body = new GameObject("Body");
        body.transform.SetParent(avatar.transform);
        var renderer = body.AddComponent<SkinnedMeshRenderer>();
        renderer.sharedMesh = new Mesh();
        foreach (var name in names)
            renderer.sharedMesh.AddBlendShapeFrame(name, 100f, null, null, null);
        var descriptor = avatar.AddComponent<AvatarExpressionDescriptor>();
        ExpressionAutoMapper.ResetSlots(descriptor);
        return (descriptor, renderer);
    }

    [Fact]
    public void The_players_avatar_gets_its_auto_mapped_weights_after_the_rig_updates()
    {
        using var session = new ModSession();
        var eye = Tracking.EyeData;
        var face = Tracking.FaceData;
        // Openness 0.25 and 0.5 are expected as blink weights 75 and 50, that is (1 - openness) x
        // 100; a 5 mm pupil becomes 50 by the (d - 2) / (8 - 2) scale the applier test checks.
        eye.Left.Openness = 0.25f;
        eye.Right.Openness = 0.5f;
        eye.Left.PupilDiameterMm = eye.Right.PupilDiameterMm = 5f;
        face.JawOpen = 0.8f;
        face.MouthCornerPullLeft = 1f;
        face.LipFunnelUpperLeft = face.LipFunnelUpperRight = face.LipFunnelLowerLeft = face.LipFunnelLowerRight = 0.4f;
        face.CheekPuffLeft = face.CheekPuffRight = 0.6f;
        Tracking.VisemeData.AA = 0.7f;  // visemes are off, so it does not show
        // A second RigManager whose avatar is the session's reflection; its Update runs after the
        // player's frames, and the checks below expect the player's avatar to still carry the
        // weights from tracking.
        var other = new GameObject("Other rig").AddComponent<RigManager>();
        other.avatar = session.Scene.Reflection;

        session.Frames();
        other.Update();

        var expected = new Dictionary<string, float>
        {
            ["eyeBlinkLeft"] = 75f, ["Blink_R"] = 50f, ["jawOpen"] = 80f, ["MouthSmile_L"] = 80f, ["mouthFunnel"] = 40f,
            ["cheekPuff"] = 60f, ["pupilDilate"] = 50f,
        };
        foreach (var (name, weight) in expected)
            Assert.Equal(weight, Scene.Weights(session.Scene.AvatarRenderer)[name], 3);
        // Comparing the sorted key sets shows no shape outside the seven was written, vrc.v_aa
        // included, even though AA is 0.7.
        Assert.Equal(expected.Keys.Order(), Scene.Weights(session.Scene.AvatarRenderer).Keys.Order());

        // Eye tracking off: the eye group falls back to neutral, the face stays.
        Press("Eye Tracking", "Enabled");
        session.Frames();
        // Only the eye shapes drop out of the weights; jawOpen keeps the 80 from the face data.
        var weights = Scene.Weights(session.Scene.AvatarRenderer);
        Assert.False(weights.ContainsKey("eyeBlinkLeft") || weights.ContainsKey("pupilDilate"));
        Assert.Equal(80f, weights["jawOpen"], 3);

        // Visemes on: the viseme group follows the viseme data (which turning them on resets).
        Press("Visemes", "Enabled");
        session.Frames();
        // Set after the first frame with visemes on, so the reset has already happened; 0.7 then
        // shows as 70 on vrc.v_aa.
        Tracking.VisemeData.AA = 0.7f;
        session.Frames();
        Assert.Equal(70f, Scene.Weights(session.Scene.AvatarRenderer)["vrc.v_aa"], 3);
    }

    [Fact]
    public void An_authored_descriptor_keeps_its_hand_set_indices_and_multipliers()
    {
        using var session = new ModSession();
        var descriptor = Authored(session);
        // The jaw slot is pointed at the mouthFunnel shape by hand with multiplier 0.5, so 0.8 x
        // 0.5 x 100 = 40 must land on mouthFunnel, the slot must keep that index through the
        // frame, and jawOpen must get nothing.
        descriptor.JawOpen.Value = Shape("mouthFunnel");
        descriptor.JawOpenMultiplier.Value = 0.5f;
        Tracking.FaceData.JawOpen = 0.8f;

        session.Frames();

        Assert.Equal(Shape("mouthFunnel"), descriptor.JawOpen.Value);
        Assert.Equal(40f, session.Scene.AvatarRenderer.GetBlendShapeWeight(Shape("mouthFunnel")), 3);
        Assert.Equal(0f, session.Scene.AvatarRenderer.GetBlendShapeWeight(Shape("jawOpen")));
    }

    [Fact]
    public void Auto_mapping_maps_a_new_descriptor_only_while_it_is_on()
    {
        using var session = new ModSession();
        Tracking.FaceData.JawOpen = 0.5f;
        // The first press turns auto mapping off, so the frame maps nothing and the avatar shows
        // no weights; after the second press the next frame maps it and JawOpen 0.5 shows as 50.
        Press("Avatar", "Auto Map Blend Shapes");

        session.Frames();
        Assert.Empty(Scene.Weights(session.Scene.AvatarRenderer));

        Press("Avatar", "Auto Map Blend Shapes");
        session.Frames();
        Assert.Equal(50f, Scene.Weights(session.Scene.AvatarRenderer)["jawOpen"], 3);
    }

    [Fact]
    public void The_mirror_shows_the_players_weights_and_leaves_other_rigs_and_inactive_reflections_alone()
    {
        using var session = new ModSession();
        Tracking.FaceData.JawOpen = 0.6f;
        var otherRig = new GameObject("Other rig").AddComponent<RigManager>();
        var otherMirror = new GameObject("Other mirror").AddComponent<Mirror>();
        otherMirror.rigManager = otherRig;
        // The other mirror reflects a separate avatar built by Descriptor with its own jawOpen
        // shape, so a write reaching the wrong reflection would show up on otherRenderer.
        var (otherDescriptor, otherRenderer) = Descriptor("jawOpen");
        otherMirror.Reflection = otherDescriptor.gameObject.AddComponent<Avatar>();

        session.Frames();
        // WriteTransforms on the other mirror runs after the player's frames; its reflection must
        // still get no weights.
        otherMirror.WriteTransforms();

        // The session's reflection must carry exactly the avatar's weights, so JawOpen 0.6 shows
        // as 60 on it too.
        Assert.Equal(Scene.Weights(session.Scene.AvatarRenderer), Scene.Weights(session.Scene.ReflectionRenderer));
        Assert.Equal(60f, Scene.Weights(session.Scene.ReflectionRenderer)["jawOpen"], 3);
        Assert.Empty(Scene.Weights(otherRenderer));

        // With the reflection inactive, a frame with JawOpen 0.2 must leave its old 60 in place
        // instead of writing 20.
        session.Scene.Reflection.gameObject.SetActive(false);
        Tracking.FaceData.JawOpen = 0.2f;
        session.Frames();
        Assert.Equal(60f, Scene.Weights(session.Scene.ReflectionRenderer)["jawOpen"], 3);
    }

    [Fact]
    public void The_rigs_eye_gaze_follows_the_eyes_with_a_convergence_distance_and_holds_through_a_blink()
    {
        using var session = new ModSession();
        var rig = session.Scene.ControllerRig;
        ClearGaze(session);
        var eye = Tracking.EyeData;
        (eye.Left.GazeX, eye.Left.GazeY, eye.Right.GazeX, eye.Right.GazeY) = (0.05f, 0.1f, -0.05f, 0.1f);
        // Scale 2 on the rig's root doubles the convergence distance in eyeGaze.w.
        rig.vrRoot.localScale = new Vector3(2f, 2f, 2f);

        session.Frames();

        // IPD 0.064 m over vergence 0.1 is 0.64 m deep, along a ray of length |(0, 0.1, 1)|, at scale 2.
        var length = MathF.Sqrt(1.01f);
        // The gaze is the two eyes' mean (0, 0.1) taken as the ray (x, y, 1) and normalised; with
        // length about 1.005, w is about 0.64 x 1.005 x 2 = 1.286.
        Assert.Equal(0f, rig.eyeGaze.x, 4);
        Assert.Equal(0.1f / length, rig.eyeGaze.y, 4);
        Assert.Equal(1f / length, rig.eyeGaze.z, 4);
        Assert.Equal(0.64f * length * 2f, rig.eyeGaze.w, 3);

        // Both eyes closed: the last gaze stays.
        var before = rig.eyeGaze;
        // Openness 0 on both eyes must freeze eyeGaze, so the new left GazeX of 0.5 is ignored.
        eye.Left.Openness = eye.Right.Openness = 0f;
        eye.Left.GazeX = 0.5f;
        session.Frames();
        Assert.Equal(before, rig.eyeGaze);

        // Eye tracking off: nothing is written, and the held gaze is gone when it comes back.
        Press("Eye Tracking", "Enabled");
        // Zeroing eyeGaze by hand shows whether a frame with eye tracking off writes anything.
        rig.eyeGaze = default;
        session.Frames();
        Press("Eye Tracking", "Enabled");
        // Both eyes are still closed here, so no new gaze is computed; the frame could only repeat
        // a held gaze, and default means it was dropped.
        session.Frames();
        Assert.Equal(default, rig.eyeGaze);
    }

    /// <summary>
    /// Each row gives a name and the Exact, Whole and Stem keys and Side that Parse must produce:
    /// Exact keeps digits such as those in Body.001 and VRCBlink2 that Whole drops, Stem drops the
    /// side marker, and a bare L or a name with both Left and Right gets Side.None.
    /// </summary>
    [Theory]
    [InlineData("vrc.v_aa", "vaa", "aa", "aa", Side.None)]
    [InlineData("Blink_R", "blinkr", "blinkr", "blink", Side.Right)]
    [InlineData("EYEBLINKL", "eyeblinkl", "eyeblinkl", "eyeblink", Side.Left)]
    [InlineData("Brow_Right_Up", "browrightup", "browrightup", "browup", Side.Right)]
    [InlineData("Eye_Left_Right", "eyeleftright", "eyeleftright", "eyeleftright", Side.None)]
    [InlineData("Node.001.Blink", "blink", "blink", "blink", Side.None)]
    [InlineData("Node.001.eyeBlink.L", "eyeblinkl", "eyeblinkl", "eyeblink", Side.Left)]
    [InlineData("Body.001", "body001", "body", "body", Side.None)]
    [InlineData("VRCBlink2", "vrcblink2", "blink", "blink", Side.None)]
    [InlineData("L", "l", "l", "l", Side.None)]
    internal void Blend_shape_names_parse_into_their_keys_and_side(string name, string exact, string whole, string stem, Side side)
    {
        var parsed = BlendShapeName.Parse(name);

        Assert.Equal((exact, whole, stem, side), (parsed.Exact, parsed.Whole, parsed.Stem, parsed.Side));
    }

    [Fact]
    public void The_mapper_assigns_by_tier_steps_combined_slots_aside_and_uses_each_shape_once()
    {
        // Shape indices: blink_L 0, eyeBlinkLeft 1, cheekPuff 2, cheekPuffLeft 3, pupilDilate 4,
        // mouthFunnel 5.
        var (descriptor, _) = Descriptor("blink_L", "eyeBlinkLeft", "cheekPuff", "cheekPuffLeft", "pupilDilate", "mouthFunnel");
        // Descriptor leaves the renderer unbound, so the Body child's renderer is bound before
        // mapping.
        descriptor.skinnedMeshRenderer.Value = descriptor.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0];

        var added = ExpressionAutoMapper.Map(descriptor);

        // The exact name wins over the earlier alias; blink_L then has no free slot of its own.
        Assert.Equal(1, descriptor.EyeBlinkLeft.Value);
        Assert.Equal(ExpressionSlots.Unmapped, descriptor.EyeClosedLeft.Value);
        // cheekPuff's combined slot steps aside for the mapped left slot; pupilDilate's does not.
        Assert.Equal(3, descriptor.CheekPuffLeft.Value);
        Assert.Equal(ExpressionSlots.Unmapped, descriptor.CheekPuffSuck_Pos.Value);
        Assert.Equal(4, descriptor.PupilDilation.Value);
        Assert.Equal(5, descriptor.LipFunnel.Value);
        // Four slots are filled (EyeBlinkLeft, CheekPuffLeft, PupilDilation, LipFunnel) while
        // blink_L and cheekPuff stay unused, and Map returns that count.
        Assert.Equal(4, added);
    }

    [Fact]
    public void The_mapper_keeps_existing_indices_and_binds_the_child_mesh_that_maps_most()
    {
        // foo and bar on the Body child match no slot, while the Face child's jawOpen,
        // eyeBlinkLeft and mouthClose (indices 0, 1, 2) match three, so Face must be the mesh
        // bound.
        var (descriptor, _) = Descriptor("foo", "bar");
        var second = new GameObject("Face");
        second.transform.SetParent(descriptor.transform);
        var face = second.AddComponent<SkinnedMeshRenderer>();
        face.sharedMesh = new Mesh();
        foreach (var name in new[] { "jawOpen", "eyeBlinkLeft", "mouthClose" })
            face.sharedMesh.AddBlendShapeFrame(name, 100f, null, null, null);
        // A preset index must survive mapping even though eyeBlinkLeft on Face would fit the slot.
        descriptor.EyeBlinkLeft.Value = 7;

        ExpressionAutoMapper.Map(descriptor);

        Assert.Same(face, descriptor.skinnedMeshRenderer.Value);
        Assert.Equal(7, descriptor.EyeBlinkLeft.Value);
        // JawOpen and MouthClosed get Face's indices 0 and 2.
        Assert.Equal((0, 2), (descriptor.JawOpen.Value, descriptor.MouthClosed.Value));
    }

    [Fact]
    public void The_applier_clamps_multipliers_splits_signed_slots_and_normalises_pupils()
    {
        using var session = new ModSession();
        var descriptor = Authored(session);
        (descriptor.JawOpen.Value, descriptor.JawOpenMultiplier.Value) = (0, 3f);
        (descriptor.MouthClosed.Value, descriptor.MouthClosedMultiplier.Value) = (1, -1f);
        (descriptor.JawX_Pos.Value, descriptor.JawX_Neg.Value) = (2, 3);
        (descriptor.PupilDilation.Value, descriptor.PupilDilationLeft.Value) = (4, 5);
        descriptor.TongueOut.Value = 6;
        // Index 99 is past the avatar's shapes; the frame has to get through it for the checks
        // below to run.
        descriptor.CheekSuck.Value = 99;
        var face = Tracking.FaceData;
        (face.JawOpen, face.MouthClosed, face.JawRight, face.JawLeft, face.TongueOut) = (0.4f, 0.9f, 0.1f, 0.4f, float.NaN);
        var eye = Tracking.EyeData;
        (eye.Left.PupilDiameterMm, eye.Right.PupilDiameterMm) = (8f, 2f);

        // Combined pupil is (8 + 2) / 2 = 5 mm, and (5 - 2) / (8 - 2) = 0.5 gives 50; the left
        // pupil alone is 8 mm, the top of the range, giving 100.
        session.Frames();

        var renderer = session.Scene.AvatarRenderer;
        Assert.Equal(80f, renderer.GetBlendShapeWeight(0), 3);   // 0.4 x 2, the multiplier's cap
        Assert.Equal(0f, renderer.GetBlendShapeWeight(1));       // a negative multiplier acts as 0
        Assert.Equal(0f, renderer.GetBlendShapeWeight(2));       // JawRight - JawLeft = -0.3: _Pos is 0
        Assert.Equal(30f, renderer.GetBlendShapeWeight(3), 3);   // and _Neg is 0.3
        Assert.Equal(50f, renderer.GetBlendShapeWeight(4), 3);   // combined pupil: 5 mm in 2..8
        Assert.Equal(100f, renderer.GetBlendShapeWeight(5), 3);  // left pupil: 8 mm
        Assert.Equal(0f, renderer.GetBlendShapeWeight(6));       // NaN writes 0

        // The neutral pupil (2 mm) drives no dilation at all.
        eye.Left.PupilDiameterMm = 2f;
        session.Frames();
        // Combined (2 + 2) / 2 = 2 mm maps to 0.
        Assert.Equal(0f, renderer.GetBlendShapeWeight(4));
    }

    [Fact]
    public void Vergence_is_smoothed_held_by_a_lone_eye_and_the_IPD_falls_back_outside_its_range()
    {
        using var session = new ModSession();
        var rig = session.Scene.ControllerRig;
        ClearGaze(session);
        var eye = Tracking.EyeData;
        (eye.Left.GazeX, eye.Right.GazeX) = (0.05f, -0.05f);
        // First sample: vergence is left minus right GazeX, 0.05 - (-0.05) = 0.1, with nothing
        // held from before to smooth from after ClearGaze.
        session.Frames();
        (eye.Left.GazeX, eye.Right.GazeX) = (0.1f, -0.1f);
        try
        {
            // Putting the right eye at x = 0.1 makes the head device report an IPD of 0.132 m,
            // outside the accepted range.
            InputDevices.SetFeatureValue(XRNode.Head, CommonUsages.rightEyePosition, new Vector3(0.1f, 0f, 0f));
            session.Frames();

            // The second sample moves vergence a share 1 - e^(-dt / 0.1) of the way from 0.1 to 0.2,
            // and an IPD of 0.132 m is replaced by 0.063 m.
            var vergence = 0.1f + 0.1f * (1f - MathF.Exp(-(1f / 60f) / 0.1f));
            Assert.Equal(0.063f / vergence, rig.eyeGaze.w, 3);

            // With the right eye closed, the left eye alone is offset by half the held vergence.
            eye.Right.Openness = 0f;
            eye.Left.GazeX = 0.3f;
            session.Frames();
            // x = 0.3 - 0.115 / 2, about 0.242, and the ray (x, 0, 1) normalised gives eyeGaze.x
            // of about 0.236.
            var x = 0.3f - vergence * 0.5f;
            Assert.Equal(x / MathF.Sqrt(x * x + 1f), rig.eyeGaze.x, 4);
        }
        finally
        {
            // Runs even when an assertion fails, because InputDevices keeps the head device's
            // feature values in a static dictionary that outlives this session.
            InputDevices.SetFeatureValue(XRNode.Head, CommonUsages.rightEyePosition, new Vector3(0.032f, 0f, 0f));
        }
    }
}
