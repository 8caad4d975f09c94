/*
 * Checks what one mod load leaves behind: both providers registered, Babble started and no "not
 * available" message logged. It also checks the six Eye Tracking subpages in menu order and a
 * RigManager.Update postfix from RigManagerPatches, found through Harmony's patch info.
 */
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using Xunit;

namespace EyeTracking.Tests;

public class StartTests
{
    [Fact]
    public void Loading_the_mod_registers_the_providers_starts_Babble_builds_the_menu_and_patches_the_game()
    {
        using var session = new ModSession();

        Assert.Contains("Registered Babble", session.Log);
        Assert.Contains("Registered Steam Link", session.Log);
        Assert.Contains("Started Babble", session.Log);
        Assert.DoesNotContain("not available", session.Log);
        Assert.Equal(new[] { "Tracking Provider", "Eye Tracking", "Face Tracking", "Visemes", "Foveated Rendering", "Avatar" },
            ModSession.Page("Eye Tracking").Elements.OfType<PageLinkElement>().Select(link => link.ElementName));
        var patches = HarmonyLib.Harmony.GetPatchInfo(typeof(RigManager).GetMethod(nameof(RigManager.Update)));
        Assert.Contains(patches.Postfixes, patch => patch.PatchMethod.DeclaringType.Name == "RigManagerPatches");
    }
}
