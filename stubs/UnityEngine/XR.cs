/*
 * Stand-in for Unity's XR input devices: the device at a node is valid once the host has given it
 * a feature value, and answers the feature values the host set (the headset's eye positions).
 */
namespace UnityEngine.XR;

public enum XRNode
{
    Head = 3,
}

public readonly struct InputFeatureUsage<T>
{
    public InputFeatureUsage(string name) => this.name = name;

    public string name { get; }
}

public static class CommonUsages
{
    public static readonly InputFeatureUsage<Vector3> leftEyePosition = new("LeftEyePosition");
    public static readonly InputFeatureUsage<Vector3> rightEyePosition = new("RightEyePosition");
}

public readonly struct InputDevice
{
    private readonly Dictionary<string, Vector3> features;

    internal InputDevice(Dictionary<string, Vector3> features) => this.features = features;

    public bool isValid => features != null;

    public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value)
    {
        value = default;
        return features != null && features.TryGetValue(usage.name, out value);
    }
}

public static class InputDevices
{
    private static readonly Dictionary<XRNode, Dictionary<string, Vector3>> Devices = new();

    public static InputDevice GetDeviceAtXRNode(XRNode node) => new(Devices.GetValueOrDefault(node));

    /// <summary>Sets what the device at the node reports, as the host's headset.</summary>
    public static void SetFeatureValue(XRNode node, InputFeatureUsage<Vector3> usage, Vector3 value)
    {
        if (!Devices.TryGetValue(node, out var features))
            Devices[node] = features = new Dictionary<string, Vector3>();
        features[usage.name] = value;
    }
}
