/*
 * Stand-in for Il2CppInterop's base of every wrapped object: a managed wrapper over a pointer to a
 * native object. A wrapper made from a pointer sees the same object as the one it was made from:
 * fields of a native layout are read and written in the native memory, and other state is reached
 * through the object the header's handle points back to.
 */
using System.Runtime.InteropServices;
using Il2CppInterop.Runtime.InteropTypes.Fields;

namespace Il2CppInterop.Runtime.InteropTypes;

public class Il2CppObjectBase
{
    public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

    /// <summary>An object the game creates: allocated natively, with its handle in the header.</summary>
    protected Il2CppObjectBase()
    {
        Pointer = Allocate(GetType());
        Bind(Pointer, this);
    }

    public IntPtr Pointer { get; }

    internal static IntPtr Allocate(Type type)
    {
        var nativeClass = NativeClass.Of(type);
        var pointer = Marshal.AllocHGlobal(nativeClass.Size);
        for (var i = 0; i < nativeClass.Size; i++)
            Marshal.WriteByte(pointer, i, 0);
        Marshal.WriteIntPtr(pointer, nativeClass.Pointer);
        return pointer;
    }

    internal static void Bind(IntPtr pointer, Il2CppObjectBase managed)
        => Marshal.WriteIntPtr(pointer, IntPtr.Size, GCHandle.ToIntPtr(GCHandle.Alloc(managed)));

    /// <summary>Creates an object of an injected type as the class injector does: the wrapper is made
    /// from the new native object's pointer and its field wrappers are filled in.</summary>
    internal static T Create<T>() where T : Il2CppObjectBase
    {
        var pointer = Allocate(typeof(T));
        var created = (T)Activator.CreateInstance(typeof(T), pointer);
        Bind(pointer, created);
        foreach (var field in typeof(T).GetFields())
        {
            var type = field.FieldType;
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Il2CppValueField<>) || type.GetGenericTypeDefinition() == typeof(Il2CppReferenceField<>)))
                field.SetValue(created, Activator.CreateInstance(type, true));
        }
        return created;
    }

    /// <summary>The managed object behind a native object.</summary>
    internal static T Resolve<T>(IntPtr pointer) where T : Il2CppObjectBase
        => (T)GCHandle.FromIntPtr(Marshal.ReadIntPtr(pointer, IntPtr.Size)).Target;

    /// <summary>A field of this object's native layout, in native memory.</summary>
    internal unsafe ref T Field<T>(string name) where T : unmanaged
        => ref *(T*)(Pointer + NativeClass.Of(GetType()).Offset(name));
}
