/*
 * Stand-in for UnityEngine's scene objects: game objects with components and a transform
 * hierarchy, MonoBehaviour, Camera, and meshes with named blend shapes on a SkinnedMeshRenderer
 * that keeps the weights it is given. Components are created as IL2CPP objects (see
 * Il2CppObjectBase), so a wrapper made from a component's pointer reaches the same game object.
 * The stand-in's transforms carry scale but no rotation.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine;

public class Object : Il2CppObjectBase
{
    public Object(IntPtr pointer) : base(pointer) { }

    protected Object() { }
}

public class Component : Object
{
    internal GameObject owner;

    public Component(IntPtr pointer) : base(pointer) { }

    public GameObject gameObject => Resolve<Component>(Pointer).owner;
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    public Behaviour(IntPtr pointer) : base(pointer) { }
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour(IntPtr pointer) : base(pointer) { }
}

public sealed class GameObject : Object
{
    private readonly List<Component> components = new();

    public GameObject(string name) => transform = AddComponent<Transform>();

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component
    {
        var component = Create<T>();
        component.owner = this;
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
    {
        var found = new List<T>();
        Collect(this, found, includeInactive);
        return found.ToArray();
    }

    private static void Collect<T>(GameObject gameObject, List<T> found, bool includeInactive) where T : Component
    {
        if (!includeInactive && !gameObject.activeSelf)
            return;
        found.AddRange(gameObject.components.OfType<T>());
        foreach (var child in gameObject.transform.children)
            Collect(child.gameObject, found, includeInactive);
    }
}

public sealed class Transform : Component
{
    internal readonly List<Transform> children = new();

    public Transform(IntPtr pointer) : base(pointer) { }

    public Transform parent { get; private set; }
    public Vector3 localScale { get; set; } = Vector3.one;

    public void SetParent(Transform parent)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }

    /// <summary>World direction of a local one: unchanged, since the stand-in has no rotation.</summary>
    public Vector3 TransformDirection(Vector3 direction) => direction;
}

public sealed class Camera : Behaviour
{
    public Camera(IntPtr pointer) : base(pointer) { }
}

public sealed class Mesh : Object
{
    private readonly List<string> blendShapeNames = new();

    public int blendShapeCount => blendShapeNames.Count;

    public string GetBlendShapeName(int shapeIndex) => blendShapeNames[shapeIndex];

    /// <summary>Adds a frame to the named blend shape, which is created on its first frame; the
    /// stand-in keeps the shape's name only.</summary>
    public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
    {
        if (!blendShapeNames.Contains(shapeName))
            blendShapeNames.Add(shapeName);
    }
}

public sealed class SkinnedMeshRenderer : Component
{
    private readonly Dictionary<int, float> weights = new();

    public SkinnedMeshRenderer(IntPtr pointer) : base(pointer) { }

    public Mesh sharedMesh { get; set; }

    public void SetBlendShapeWeight(int index, float value) => weights[index] = value;

    public float GetBlendShapeWeight(int index) => weights.GetValueOrDefault(index);
}
