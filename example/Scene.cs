/*
 * The host's part of the game for the example and the tests: it builds the player's rig with an
 * avatar whose mesh has the given blend shape names, the controller rig, a mirror showing the
 * player's reflection, a headset with its eye positions, and a camera rendering a headset's two
 * views with the game's VRS feature. It loads the mod, and any other mods, as MelonLoader does,
 * and runs frames as the game does: the mods' OnUpdate, the game's patched methods, then the
 * render step that calls the VRS feature and its passes through their native code.
 */
using System.Reflection;
using System.Text;
using Il2CppSLZ.Bonelab.SaveData;
using Il2CppSLZ.Graphics2.VRS;
using Il2CppSLZ.Marrow;
using MelonLoader;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR;
using Avatar = Il2CppSLZ.VRMK.Avatar;

namespace Example;

public sealed class Scene
{
    /// <summary>Half the distance between the headset's eyes, in metres.</summary>
    private const float HalfIpd = 0.032f;

    private readonly RenderingData renderingData;

    public Scene(IEnumerable<string> blendShapeNames)
    {
        var mesh = new Mesh();
        foreach (var name in blendShapeNames)
            mesh.AddBlendShapeFrame(name, 100f, null, null, null);

        var rigObject = new GameObject("RigManager");
        Rig = rigObject.AddComponent<RigManager>();
        Rig.avatar = Avatar = CreateAvatar("Avatar", mesh, rigObject.transform, out var renderer);
        AvatarRenderer = renderer;
        BoneLib.Player.RigManager = Rig;

        ControllerRig = new GameObject("OpenControllerRig").AddComponent<OpenControllerRig>();
        ControllerRig.manager = Rig;
        ControllerRig.vrRoot = new GameObject("VRRoot").transform;

        var mirrorObject = new GameObject("Mirror");
        Mirror = mirrorObject.AddComponent<Mirror>();
        Mirror.rigManager = Rig;
        Mirror.Reflection = Reflection = CreateAvatar("Reflection", mesh, mirrorObject.transform, out renderer);
        ReflectionRenderer = renderer;

        InputDevices.SetFeatureValue(XRNode.Head, CommonUsages.leftEyePosition, new Vector3(-HalfIpd, 0f, 0f));
        InputDevices.SetFeatureValue(XRNode.Head, CommonUsages.rightEyePosition, new Vector3(HalfIpd, 0f, 0f));

        // Both views look down -z in view space, as Unity's camera does.
        var camera = new GameObject("Camera").AddComponent<Camera>();
        var xr = new XRPass(0, 2);
        for (var view = 0; view < 2; view++)
            xr.SetView(view, Matrix4x4.Scale(new Vector3(1f, 1f, -1f)), Matrix4x4.Perspective(100f, 0.9f, 0.01f, 1000f));
        renderingData = new RenderingData(camera, xr);
        // The game's own table shades everything at full rate (1x1); the GPU goes up to 8x8.
        Feature = new VRSRenderFeature(new ShadingRateResource(new int[16], 6),
            new VRSRadii { RDMInnerRadius = 0.25f, RDMOuterRadius = 0.4f });
    }

    public RigManager Rig { get; }
    public Avatar Avatar { get; }
    public SkinnedMeshRenderer AvatarRenderer { get; }
    public OpenControllerRig ControllerRig { get; }
    public Mirror Mirror { get; }
    public Avatar Reflection { get; }
    public SkinnedMeshRenderer ReflectionRenderer { get; }
    public VRSRenderFeature Feature { get; }

    /// <summary>Loads the mod and the other mods given, as MelonLoader loads its Mods folder.</summary>
    public static List<MelonBase> LoadMods(IEnumerable<Assembly> mods)
        => MelonHost.Load(new[] { typeof(EyeTracking.Tracking).Assembly }.Concat(mods));

    public void Frame(float deltaTime)
    {
        Time.unscaledDeltaTime = deltaTime;
        MelonHost.Update();
        ControllerRig.OnEarlyUpdate();
        Rig.Update();
        Mirror.WriteTransforms();
        Feature.AddRenderPasses(renderingData);
        Feature.SetGlobals.OnCameraSetup(renderingData);
        Feature.Initialize.OnCameraSetup(renderingData);
    }

    public static void LoadScene(string name) => MelonHost.SceneInitialized(0, name);

    /// <summary>The weights by blend shape name that are not zero.</summary>
    public static Dictionary<string, float> Weights(SkinnedMeshRenderer renderer)
    {
        var weights = new Dictionary<string, float>();
        for (var i = 0; i < renderer.sharedMesh.blendShapeCount; i++)
            if (renderer.GetBlendShapeWeight(i) != 0f)
                weights[renderer.sharedMesh.GetBlendShapeName(i)] = renderer.GetBlendShapeWeight(i);
        return weights;
    }

    public string Show()
    {
        var text = new StringBuilder();
        text.AppendLine("avatar:     " + Format(Weights(AvatarRenderer)));
        text.AppendLine("reflection: " + Format(Weights(ReflectionRenderer)));
        text.AppendLine("eyeGaze:    " + ControllerRig.eyeGaze);
        var radii = Feature.Initialize.PublishedRadii;
        text.AppendLine($"VRS:        centres {Feature.SetGlobals.PublishedEyeCoords}, radii {radii.RDMInnerRadius:F3}/{radii.RDMOuterRadius:F3}, table {string.Join(' ', Feature.Initialize.SRR.Rates)}");
        text.Append("visualization: " + GraphicsManager.FoveatedVisualization);
        return text.ToString();
    }

    private static string Format(Dictionary<string, float> weights)
        => weights.Count == 0 ? "(all zero)" : string.Join(", ", weights.Select(weight => $"{weight.Key}={weight.Value:F1}"));

    private static Avatar CreateAvatar(string name, Mesh mesh, Transform parent, out SkinnedMeshRenderer renderer)
    {
        var avatarObject = new GameObject(name);
        avatarObject.transform.SetParent(parent);
        var body = new GameObject(name + " Body");
        body.transform.SetParent(avatarObject.transform);
        renderer = body.AddComponent<SkinnedMeshRenderer>();
        renderer.sharedMesh = mesh;
        return avatarObject.AddComponent<Avatar>();
    }
}
