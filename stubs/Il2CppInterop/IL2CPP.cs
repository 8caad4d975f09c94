/*
 * Stand-in for the IL2CPP runtime's class and field metadata: a stand-in type that the mod reads
 * natively registers its fields by name in its static constructor; objects of it are laid out in
 * unmanaged memory as two pointers of header (class, then a handle to the managed object) followed
 * by those fields. il2cpp_class_get_field_from_name and il2cpp_field_get_offset answer from that
 * layout, with offsets measured from the object start as IL2CPP measures them.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Il2CppInterop.Runtime;

public static class IL2CPP
{
    public static IntPtr il2cpp_class_get_field_from_name(IntPtr clazz, string name)
        => NativeClass.FromPointer(clazz).Fields.GetValueOrDefault(name);

    public static uint il2cpp_field_get_offset(IntPtr field) => (uint)Marshal.ReadInt32(field);
}

public static class Il2CppClassPointerStore<T>
{
    public static IntPtr NativeClassPtr;
}

internal sealed class NativeClass
{
    internal static readonly int HeaderSize = 2 * IntPtr.Size;
    private static readonly Dictionary<Type, NativeClass> Classes = new();

    private NativeClass((string Name, int Size)[] layout)
    {
        Size = HeaderSize;
        foreach (var (name, size) in layout)
        {
            // Each field is aligned to its own size, up to a pointer.
            var alignment = Math.Min(size, IntPtr.Size);
            Size = (Size + alignment - 1) / alignment * alignment;
            var field = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(field, Size);
            Fields[name] = field;
            Size += size;
        }
        Pointer = GCHandle.ToIntPtr(GCHandle.Alloc(this));
    }

    internal Dictionary<string, IntPtr> Fields { get; } = new();
    internal int Size { get; }
    internal IntPtr Pointer { get; }

    internal static void Register<T>(params (string Name, int Size)[] layout)
        => Il2CppClassPointerStore<T>.NativeClassPtr = (Classes[typeof(T)] = new NativeClass(layout)).Pointer;

    internal static NativeClass Of(Type type)
    {
        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        if (!Classes.TryGetValue(type, out var nativeClass))
            Classes[type] = nativeClass = new NativeClass(Array.Empty<(string, int)>());
        return nativeClass;
    }

    internal static NativeClass FromPointer(IntPtr pointer) => (NativeClass)GCHandle.FromIntPtr(pointer).Target;

    internal int Offset(string field) => Marshal.ReadInt32(Fields[field]);
}
