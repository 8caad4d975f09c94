/*
 * Loads a second mod assembly defining two tracking providers and checks that the eye-tracking mod
 * registers each, gives it a menu page, drives only the current one and copes with one whose start
 * throws. TestProvider counts Tick calls with Interlocked, since the test waits on that count by
 * polling and sleeping rather than by frames, and counts MainThreadTick calls plainly against the
 * frames it runs.
 */
using BoneLib.BoneMenu;
using Example;
using EyeTracking.Tests;
using MelonLoader;
using UnityEngine;
using Xunit;
using Provider = EyeTracking.TrackingProvider.TrackingProvider;

[assembly: MelonInfo(typeof(ProviderMod), "ProviderMod", "1.0.0", "Tests")]

namespace EyeTracking.Tests;

/// <summary>Another mod, which adds tracking providers of its own.</summary>
public class ProviderMod : MelonMod
{
}

public class TestProvider : Provider
{
    internal static int Ticks;
    internal static int MainThreadTicks;
    /// <summary>
    /// Kept so the test can check that the page handed to CreateMenu is the one under Tracking
    /// Provider, Test Provider.
    /// </summary>
    internal static Page MenuPage;
    private bool loaded;

    public override string Name => "Test Provider";
    public override bool SupportsEye => true;
    public override bool SupportsFace => false;
    public override bool IsLoaded => loaded;

    public override void OnStart() => loaded = true;
    public override void OnStop() => loaded = false;

    public override void Tick()
    {
        Interlocked.Increment(ref Ticks);
        // Openness 0.2 is expected as an eyeBlinkLeft weight of 80 once this provider is current.
        Tracking.EyeData.Left.Openness = 0.2f;
    }

    public override void MainThreadTick() => MainThreadTicks++;

    public override void CreateMenu(Page page)
    {
        MenuPage = page;
        page.CreateFunction("Calibrate", Color.white, null);
    }
}

public class BrokenProvider : Provider
{
    private bool loaded;

    public override string Name => "Broken";
    public override bool SupportsEye => true;
    public override bool SupportsFace => true;
    public override bool IsLoaded => loaded;

    public override void OnStart()
    {
        loaded = true;
        // loaded is set before the throw, yet the test expects IsLoaded to be false once the
        // switch fails.
        throw new InvalidOperationException("no device");
    }

    public override void OnStop() => loaded = false;
}

public class ExternalProviderTests
{
    [Fact]
    public void A_provider_from_another_mod_is_registered_gets_its_page_and_ticks_only_while_current()
    {
        using var session = new ModSession(null, typeof(ProviderMod).Assembly);
        var list = ModSession.Page("Eye Tracking", "Tracking Provider", "Switch Tracking Provider");

        Assert.Contains("Registered Test Provider", session.Log);
        Assert.Same(TestProvider.MenuPage, ModSession.Page("Eye Tracking", "Tracking Provider", "Test Provider"));
        Assert.Equal(new[] { "Calibrate" }, TestProvider.MenuPage.Elements.Select(element => element.ElementName));

        ModSession.Element<FunctionElement>(list, "Test Provider").Press();
        ModSession.WaitFor(() => TestProvider.Ticks > 2);
        // Three frames while current must give exactly three MainThreadTick calls.
        session.Frames(3);
        Assert.Equal(3, TestProvider.MainThreadTicks);
        Assert.Equal(80f, Scene.Weights(session.Scene.AvatarRenderer)["eyeBlinkLeft"], 3);

        ModSession.Element<FunctionElement>(list, "Babble").Press();
        // After switching to Babble, neither count may move across a 50 ms sleep and a frame.
        var ticks = TestProvider.Ticks;
        Thread.Sleep(50);
        session.Frames();
        Assert.Equal((ticks, 3), (TestProvider.Ticks, TestProvider.MainThreadTicks));

        ModSession.Element<FunctionElement>(list, "Broken").Press();
        Assert.Contains("Failed to start Broken", session.Log);
        Assert.False(session.Core.TrackingProviderManager.CurrentProvider.IsLoaded);
    }
}
