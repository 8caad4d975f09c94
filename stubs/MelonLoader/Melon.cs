/*
 * Stand-in for MelonLoader's melon classes: the lifecycle a mod overrides, its logger, its Harmony
 * instance, the assembly it came from and the list of registered melons. MelonHost creates,
 * registers and drives them as the loader does.
 */
using System.Reflection;

namespace MelonLoader;

public abstract class MelonBase
{
    private static readonly List<MelonBase> registeredMelons = new();

    public static IReadOnlyList<MelonBase> RegisteredMelons => registeredMelons;

    public MelonInfoAttribute Info { get; internal set; }
    public MelonAssembly MelonAssembly { get; internal set; }
    public MelonLogger.Instance LoggerInstance { get; internal set; }
    public HarmonyLib.Harmony HarmonyInstance { get; internal set; }

    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
    public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }

    internal void Register() => registeredMelons.Add(this);

    /// <summary>Removes the melon from the registered melons and undoes its Harmony patches.</summary>
    public void Unregister()
    {
        registeredMelons.Remove(this);
        HarmonyInstance?.UnpatchAll(HarmonyInstance.Id);
    }
}

public abstract class MelonMod : MelonBase
{
}

public sealed class MelonAssembly
{
    internal MelonAssembly(Assembly assembly) => Assembly = assembly;

    public Assembly Assembly { get; }
}

public static class MelonLogger
{
    /// <summary>A melon's logger: each line goes to the console under the melon's name.</summary>
    public sealed class Instance
    {
        private readonly string name;

        public Instance(string name) => this.name = name;

        public void Msg(string text) => Write("", text);
        public void Warning(string text) => Write("[WARNING] ", text);
        public void Error(string text) => Write("[ERROR] ", text);

        private void Write(string level, string text)
            => Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] [{name}] {level}{text}");
    }
}
