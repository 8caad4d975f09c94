/*
 * Stand-in for MelonLoader's attributes: MelonInfo names the melon class of an assembly, MelonGame
 * the game it is made for, and RegisterTypeInIl2Cpp marks a class to be injected into the IL2CPP
 * runtime (the stand-in fills its field wrappers when a component of it is added).
 */
namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
    {
        SystemType = type;
        Name = name;
        Version = version;
        Author = author;
    }

    public Type SystemType { get; }
    public string Name { get; }
    public string Version { get; }
    public string Author { get; }
}

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class MelonGameAttribute : Attribute
{
    public MelonGameAttribute(string developer = null, string name = null)
    {
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterTypeInIl2CppAttribute : Attribute
{
}
