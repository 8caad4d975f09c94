/*
 * Stand-in for Il2CppInterop's field wrappers, struct arrays and attributes. The field wrappers
 * hold their value in the wrapper; Il2CppObjectBase.Create fills them in when an object of an
 * injected type is created.
 */
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes.Fields
{
    public sealed class Il2CppValueField<T> where T : unmanaged
    {
        internal Il2CppValueField() { }

        public T Value { get; set; }
    }

    public sealed class Il2CppReferenceField<T> where T : Il2CppObjectBase
    {
        internal Il2CppReferenceField() { }

        public T Value { get; set; }
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppStructArray<T> where T : unmanaged
    {
        private readonly T[] items;

        public Il2CppStructArray(long size) => items = new T[size];

        public int Length => items.Length;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }
    }
}

namespace Il2CppInterop.Runtime.Attributes
{
    /// <summary>Keeps a member of an injected type out of the IL2CPP runtime.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class HideFromIl2CppAttribute : Attribute
    {
    }
}
