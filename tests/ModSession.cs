/*
 * Starts the mod as the example host does (its Scene, MelonLoader's loader part) in a working
 * folder of its own, so the preferences file starts empty unless a test reuses the folder, and
 * captures what the mod logs. Dispose stops what the mod left running (its provider's socket, its
 * native hooks, the microphone), unregisters the melons and clears the menu, so the next session
 * starts afresh.
 */
using System.Reflection;
using BoneLib.BoneMenu;
using EyeTracking.VRS;
using Example;
using MelonLoader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EyeTracking.Tests;

internal sealed class ModSession : IDisposable
{
    internal static readonly string[] BlendShapes =
    {
        "Body.001", "eyeBlinkLeft", "Blink_R", "jawOpen", "MouthSmile_L", "mouthFunnel", "cheekPuff", "pupilDilate", "vrc.v_aa", "vrc.v_sil",
    };

    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new();
    private readonly List<MelonBase> melons;

    internal ModSession(string folder = null, params Assembly[] mods)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("eyetracking").FullName;
        Environment.CurrentDirectory = Folder;
        Console.SetOut(TextWriter.Synchronized(log));
        Scene = new Scene(BlendShapes);
        melons = Scene.LoadMods(mods);
    }

    internal string Folder { get; }
    internal Scene Scene { get; }
    internal Core Core => Core.Instance;
    internal string Log => log.ToString();

    internal void Frames(int count = 1)
    {
        for (var i = 0; i < count; i++)
            Scene.Frame(1f / 60f);
    }

    /// <summary>The page reached from the root through the page links named.</summary>
    internal static Page Page(params string[] path)
    {
        var page = BoneLib.BoneMenu.Page.Root;
        foreach (var name in path)
            page = page.Elements.OfType<PageLinkElement>().Single(link => link.ElementName == name).Page;
        return page;
    }

    /// <summary>The element of a page whose name starts as given.</summary>
    internal static T Element<T>(Page page, string name) where T : Element
        => page.Elements.OfType<T>().Single(element => element.ElementName.StartsWith(name, StringComparison.Ordinal));

    /// <summary>Waits up to two seconds for a condition that another thread makes true.</summary>
    internal static void WaitFor(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(2);
        while (!condition() && DateTime.UtcNow < until)
            Thread.Sleep(5);
        Assert.True(condition());
    }

    public void Dispose()
    {
        Core.TrackingProviderManager.CurrentProvider?.Stop();
        VRSHooks.Detach();
        foreach (var melon in melons)
            melon.Unregister();
        BoneLib.BoneMenu.Page.Root.RemoveAll();
        foreach (var device in UnityEngine.Microphone.devices)
            UnityEngine.Microphone.End(device);
        UnityEngine.Microphone.DeviceFolder = null;
        Tracking.VisemeData.Reset();
        Console.SetOut(console);
    }
}
