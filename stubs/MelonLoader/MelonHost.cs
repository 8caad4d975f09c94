/*
 * Stand-in for the loader part of MelonLoader, which the host program runs: it loads mod
 * assemblies, creates the melon each one's MelonInfo names, registers them all, applies each
 * assembly's Harmony patches, then initializes every melon. Update and SceneInitialized pass the
 * game's frame and scene events on to the registered melons.
 */
using System.Reflection;

namespace MelonLoader;

public static class MelonHost
{
    /// <summary>Loads the mods in the given assemblies and returns the melons created.</summary>
    public static List<MelonBase> Load(IEnumerable<Assembly> assemblies)
    {
        var melons = new List<MelonBase>();
        foreach (var assembly in assemblies)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            if (info == null)
            {
                Console.WriteLine($"[MelonLoader] {assembly.GetName().Name} has no MelonInfo and is not loaded.");
                continue;
            }

            var melon = (MelonBase)Activator.CreateInstance(info.SystemType, true);
            melon.Info = info;
            melon.MelonAssembly = new MelonAssembly(assembly);
            melon.LoggerInstance = new MelonLogger.Instance(info.Name);
            melon.HarmonyInstance = new HarmonyLib.Harmony($"{assembly.FullName}:{info.Name}");
            melon.Register();
            melons.Add(melon);
            Console.WriteLine($"[MelonLoader] Loaded {info.Name} v{info.Version} by {info.Author}");
        }

        foreach (var melon in melons)
            melon.HarmonyInstance.PatchAll(melon.MelonAssembly.Assembly);
        foreach (var melon in melons)
            melon.OnInitializeMelon();
        return melons;
    }

    public static void Update()
    {
        foreach (var melon in MelonBase.RegisteredMelons.ToArray())
            melon.OnUpdate();
    }

    public static void SceneInitialized(int buildIndex, string sceneName)
    {
        foreach (var melon in MelonBase.RegisteredMelons.ToArray())
            melon.OnSceneWasInitialized(buildIndex, sceneName);
    }
}
