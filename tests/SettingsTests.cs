/*
 * Checks that the menu and MelonLoader preferences agree: a press acts at once and is written to
 * the preferences file in the session's folder. A new session in that folder then starts from the
 * saved values. Also covers clamping of numeric elements and a saved provider name that matches no
 * provider.
 */
using BoneLib.BoneMenu;
using EyeTracking.VRS;
using Il2CppSLZ.Bonelab.SaveData;
using Xunit;

namespace EyeTracking.Tests;

public class SettingsTests
{
    [Fact]
    public void A_setting_changed_in_the_menu_acts_at_once_is_saved_and_is_read_back_on_the_next_start()
    {
        string folder;
        using (var session = new ModSession())
        {
            folder = session.Folder;
            var eye = ModSession.Page("Eye Tracking", "Eye Tracking");
            var foveated = ModSession.Page("Eye Tracking", "Foveated Rendering");
            var visemes = ModSession.Page("Eye Tracking", "Visemes");
            Assert.True(Tracking.EyeEnabled);

            // One press each: eye tracking off, Area up one step to 42, Strength to High,
            // Visualization on, and Noise Threshold down one step to 9.
            ModSession.Element<BoolElement>(eye, "Enabled").Press();
            ModSession.Element<IntElement>(foveated, "Area").Press();
            ModSession.Element<EnumElement>(foveated, "Strength").Press();
            ModSession.Element<BoolElement>(foveated, "Visualization").Press();
            ModSession.Element<FloatElement>(visemes, "Noise Threshold").Press(reverse: true);

            Assert.False(Tracking.EyeEnabled);
            Assert.True(GraphicsManager.FoveatedVisualization);
            // The inner radius follows the new area at once: 42 gives 0.21.
            Assert.Equal(0.21f, session.Core.VRSManager.InnerRadius);
        }

        using (var restarted = new ModSession(folder))
        {
            var preferences = restarted.Core.PreferencesManager;
            Assert.False(preferences.EyeTrackingEnabled.Value);
            Assert.Equal(42, preferences.VRSArea.Value);
            Assert.Equal(FoveationStrength.High, preferences.VRSStrength.Value);
            Assert.True(preferences.VRSDebugVisualization.Value);
            Assert.Equal(9f, preferences.VisemesNoiseThreshold.Value);
            // The restored values reach the menu elements and the tracking switch as well as the
            // preferences.
            Assert.False(ModSession.Element<BoolElement>(ModSession.Page("Eye Tracking", "Eye Tracking"), "Enabled").Value);
            Assert.Equal(42, ModSession.Element<IntElement>(ModSession.Page("Eye Tracking", "Foveated Rendering"), "Area").Value);
            Assert.False(Tracking.EyeEnabled);
        }
    }

    [Fact]
    public void Int_and_float_elements_step_within_their_bounds()
    {
        using var session = new ModSession();
        var area = ModSession.Element<IntElement>(ModSession.Page("Eye Tracking", "Foveated Rendering"), "Area");
        var threshold = ModSession.Element<FloatElement>(ModSession.Page("Eye Tracking", "Visemes"), "Noise Threshold");

        // Forty steps are more than either element needs, so both stop at their tops, 70 and 40,
        // instead of wrapping; the preferences hold the same values.
        for (var i = 0; i < 40; i++)
        {
            area.Press();
            threshold.Press();
        }
        Assert.Equal((70, 40f), (area.Value, threshold.Value));
        Assert.Equal((70, 40f), (session.Core.PreferencesManager.VRSArea.Value, session.Core.PreferencesManager.VisemesNoiseThreshold.Value));

        // Fifty steps down reach the lower bounds, 10 and 0.
        for (var i = 0; i < 50; i++)
        {
            area.Press(reverse: true);
            threshold.Press(reverse: true);
        }
        Assert.Equal((10, 0f), (area.Value, threshold.Value));
    }

    [Fact]
    public void An_unknown_saved_provider_falls_back_to_the_default_one()
    {
        // The file is written under UserData before the session starts, because ModSession makes
        // this folder the working directory.
        var folder = Directory.CreateTempSubdirectory("eyetracking").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "UserData"));
        File.WriteAllText(Path.Combine(folder, "UserData", "MelonPreferences.cfg"), "[EyeTracking]\nTrackingProvider = Nowhere\n");

        using var session = new ModSession(folder);

        // "Nowhere" falls back to Babble, which is started and written back into the preference.
        Assert.Contains("Started Babble", session.Log);
        Assert.Equal("Babble", session.Core.PreferencesManager.TrackingProvider.Value);
    }
}
