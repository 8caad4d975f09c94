/*
 * Checks the mod's foveated rendering through its Foveated Rendering menu page. It covers eye
 * centres taken from gaze, a shading-rate table chosen by strength and capped by the resource's
 * maximum, radii from area and strength, and recovery after a scene load. Each test changes
 * tracking data or menu elements, runs frames, then reads what a render feature published. Most
 * tests read the example scene's feature; the capping test builds one of its own.
 */
using System.Runtime.InteropServices;
using BoneLib.BoneMenu;
using Example;
using Il2CppInterop.Runtime;
using Il2CppSLZ.Bonelab.SaveData;
using Il2CppSLZ.Graphics2.VRS;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace EyeTracking.Tests;

public class FoveatedRenderingTests
{
    /// <summary>
    /// The table expected back in the scene's resource once foveation is off, and the one the
    /// capping test builds its own resource from.
    /// </summary>
    private static readonly int[] GameTable = new int[16];

    /// <summary>
    /// ModSession.Element matches by name prefix with Single, so a prefix that matches no element
    /// or two elements throws.
    /// </summary>
    private static T Element<T>(string name) where T : Element
        => ModSession.Element<T>(ModSession.Page("Eye Tracking", "Foveated Rendering"), name);

    /// <summary>
    /// The tests take foveation to start off in a fresh folder, so this one press turns it on, and
    /// pressing Enabled again in a test turns it off.
    /// </summary>
    private static ModSession ActiveSession()
    {
        var session = new ModSession();
        Element<BoolElement>("Enabled").Press();
        return session;
    }

    /// <summary>
    /// Entries 1 to 3 get near, 4 to 6 get far and the rest keep 5, so Table(6, 8) is {5, 6, 6, 6,
    /// 8, 8, 8, 5, ...}.
    /// </summary>
    private static int[] Table(int near, int far) => new[] { 5, near, near, near, far, far, far, 5, 5, 5, 5, 5, 5, 5, 5, 5 };

    /// <summary>Where the example's headset projects a gaze ray, in 0..1 of the view.</summary>
    private static float Project(float x)
    {
        // Treats x as the sine of a gaze angle, so x / z is its tangent, which is scaled by cot
        // 50° / 0.9 and centred on 0.5. x = 0 gives 0.5, and x = 0.3 gives z ≈ 0.954, x / z ≈
        // 0.314 and about 0.647.
        var z = MathF.Sqrt(1f - x * x);
        return 0.5f + 0.5f * (1f / MathF.Tan(50f * MathF.PI / 180f) / 0.9f) * x / z;
    }

    [Fact]
    public void The_eye_centres_follow_the_gaze_of_each_eye_while_it_is_on()
    {
        using var session = ActiveSession();
        var eye = Tracking.EyeData;
        (eye.Left.GazeX, eye.Right.GazeX) = (0.3f, -0.2f);

        session.Frames();
        // The left eye's centre is in x and y and the right eye's in z; GazeY stayed 0, so y
        // projects to 0.5.
        var centres = session.Scene.Feature.SetGlobals.PublishedEyeCoords;
        Assert.Equal(Project(0.3f), centres.x, 4);
        Assert.Equal(0.5f, centres.y, 4);
        Assert.Equal(Project(-0.2f), centres.z, 4);

        // A closed eye borrows the open eye's gaze.
        eye.Right.Openness = 0f;
        session.Frames();
        Assert.Equal(Project(0.3f), session.Scene.Feature.SetGlobals.PublishedEyeCoords.z, 4);

        // The second press turns foveation off, and every coordinate falls back to the view
        // centre, 0.5.
        Element<BoolElement>("Enabled").Press();
        session.Frames();
        Assert.Equal(new Vector4(0.5f, 0.5f, 0.5f, 0.5f), session.Scene.Feature.SetGlobals.PublishedEyeCoords);
    }

    [Fact]
    public void The_table_follows_the_strength_is_written_once_and_the_games_table_comes_back_when_off()
    {
        using var session = ActiveSession();
        var resource = session.Scene.Feature.Initialize.SRR;
        var strength = Element<EnumElement>("Strength");
        // Reads the native offset of the resource's SRRTablePtr field through the IL2CPP API, then
        // the pointer held there, so the test can write to the table's memory directly.
        var offset = (int)IL2CPP.il2cpp_field_get_offset(IL2CPP.il2cpp_class_get_field_from_name(Il2CppClassPointerStore<ShadingRateResource>.NativeClassPtr, "SRRTablePtr"));
        var tablePtr = Marshal.ReadIntPtr(resource.Pointer, offset);

        session.Frames();
        Assert.Equal(Table(6, 8), resource.Rates);

        // An unchanged strength does not write the table again.
        Marshal.WriteInt32(tablePtr, 0);
        session.Frames();
        Assert.Equal(0, Marshal.ReadInt32(tablePtr));

        // The first press selects High, the strength the settings test saves after one press, and
        // gives Table(8, 9); the next press gives Table(5, 6).
        strength.Press();
        session.Frames();
        Assert.Equal(Table(8, 9), resource.Rates);
        strength.Press();
        session.Frames();
        Assert.Equal(Table(5, 6), resource.Rates);

        Element<BoolElement>("Enabled").Press();
        session.Frames();
        Assert.Equal(GameTable, resource.Rates);
    }

    [Theory]
    [InlineData(2, 6, 6)]   // High's 4x4 and 4x8 capped at the rank-2 rate, 2x4
    [InlineData(-1, 5, 5)]  // a negative maximum allows only the finest rate
    public void The_table_is_capped_at_the_resources_maximum_rate(int maxRate, int near, int far)
    {
        using var session = ActiveSession();
        Element<EnumElement>("Strength").Press();
        // A feature of its own, outside the session's scene, whose resource starts from GameTable
        // with the given maximum; High was selected just above.
        var feature = new VRSRenderFeature(new ShadingRateResource(GameTable, maxRate), default);
        var xr = new XRPass(0, 2);
        for (var view = 0; view < 2; view++)
            xr.SetView(view, Matrix4x4.Scale(new Vector3(1f, 1f, -1f)), Matrix4x4.Perspective(90f, 1f, 0.1f, 100f));
        var renderingData = new RenderingData(new GameObject("Camera").AddComponent<Camera>(), xr);
        session.Frames();

        // Passes are added first, then the initialize pass sets up the camera, and only after that
        // is its table read.
        feature.AddRenderPasses(renderingData);
        feature.Initialize.OnCameraSetup(renderingData);

        Assert.Equal(Table(near, far), feature.Initialize.SRR.Rates);
    }

    [Fact]
    public void The_radii_follow_area_and_strength()
    {
        using var session = ActiveSession();

        session.Frames();
        var radii = session.Scene.Feature.Initialize.PublishedRadii;
        Assert.Equal(0.2f, radii.RDMInnerRadius, 5);
        Assert.Equal(0.29f, radii.RDMOuterRadius, 5);

        // One Area step down plus a switch to High lower the inner radius by 0.01 and the outer
        // one by 0.04.
        Element<IntElement>("Area").Press(reverse: true);
        Element<EnumElement>("Strength").Press();
        session.Frames();
        radii = session.Scene.Feature.Initialize.PublishedRadii;
        Assert.Equal(0.19f, radii.RDMInnerRadius, 5);
        Assert.Equal(0.25f, radii.RDMOuterRadius, 5);
    }

    [Fact]
    public void A_scene_load_reapplies_the_saved_visualization_and_the_hooks_find_the_camera_again()
    {
        using var session = ActiveSession();
        Element<BoolElement>("Visualization").Press();
        Assert.True(GraphicsManager.FoveatedVisualization);
        Tracking.EyeData.Left.GazeX = 0.3f;

        // The game's flag is flipped behind the mod's back, so it reads true after the load only
        // if the mod reapplies its saved setting.
        GraphicsManager.ToggleFoveatedVisualization();
        Scene.LoadScene("next");
        session.Frames();

        Assert.True(GraphicsManager.FoveatedVisualization);
        // Centres published from the next scene's feature show the hooks attached to its camera
        // again.
        Assert.Equal(Project(0.3f), session.Scene.Feature.SetGlobals.PublishedEyeCoords.x, 4);
    }
}
