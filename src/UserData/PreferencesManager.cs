/*
 * Keeps every setting of the mod as an entry of one MelonPreferences category, so it is restored
 * on the next start. The menu and the managers read the entries' values; each setter stores the
 * new value and saves the category at once.
 */
using EyeTracking.VRS;
using MelonLoader;

namespace EyeTracking.UserData;

/// <summary>
/// Every setting of the mod lives as an entry of the one EyeTracking category. Callers read an
/// entry's Value directly, but they change it only through the Set methods below, so each change
/// reaches the file straight away.
/// </summary>
internal class PreferencesManager
{
    /// <summary>
    /// Set saves this whole category, so saving after one entry changes also writes every other
    /// entry's current value.
    /// </summary>
    private readonly MelonPreferences_Category category;

    /// <summary>
    /// The name of the provider to select, which is Babble when nothing has been saved yet.
    /// </summary>
    internal MelonPreferences_Entry<string> TrackingProvider { get; }
    internal MelonPreferences_Entry<bool> EyeTrackingEnabled { get; }
    internal MelonPreferences_Entry<bool> FaceTrackingEnabled { get; }
    internal MelonPreferences_Entry<bool> VisemesEnabled { get; }
    /// <summary>An empty name is the default microphone.</summary>
    internal MelonPreferences_Entry<string> VisemesMicrophone { get; }
    internal MelonPreferences_Entry<bool> VisemesNoiseSuppression { get; }
    internal MelonPreferences_Entry<float> VisemesNoiseThreshold { get; }
    internal MelonPreferences_Entry<bool> VRSEnabled { get; }
    internal MelonPreferences_Entry<int> VRSArea { get; }
    /// <summary>
    /// The strength whose shading-rate table is written while foveated rendering is active; it is
    /// Medium by default.
    /// </summary>
    internal MelonPreferences_Entry<FoveationStrength> VRSStrength { get; }
    internal MelonPreferences_Entry<bool> VRSDebugVisualization { get; }
    internal MelonPreferences_Entry<bool> AutoMapBlendShapes { get; }

    internal PreferencesManager()
    {
        // Each CreateEntry gives its default only when the category holds no saved value under
        // that identifier, so the identifiers must stay the same for saved settings to carry over
        // between starts.
        category = MelonPreferences.CreateCategory("EyeTracking");
        TrackingProvider = category.CreateEntry("TrackingProvider", "Babble");
        EyeTrackingEnabled = category.CreateEntry("EyeTrackingEnabled", true);
        FaceTrackingEnabled = category.CreateEntry("FaceTrackingEnabled", true);
        VisemesEnabled = category.CreateEntry("VisemesEnabled", false);
        VisemesMicrophone = category.CreateEntry("VisemesMicrophone", "");
        VisemesNoiseSuppression = category.CreateEntry("VisemesNoiseSuppression", true);
        VisemesNoiseThreshold = category.CreateEntry("VisemesNoiseThreshold", 10f);
        VRSEnabled = category.CreateEntry("VRSEnabled", false);
        VRSArea = category.CreateEntry("VRSArea", 40);
        VRSStrength = category.CreateEntry("VRSStrength", FoveationStrength.Medium);
        VRSDebugVisualization = category.CreateEntry("VRSDebugVisualization", false);
        AutoMapBlendShapes = category.CreateEntry("AutoMapBlendShapes", true);
    }

    /// <summary>
    /// Each setter writes the file on every call, even when the value is unchanged, so a menu step
    /// saves once per press.
    /// </summary>
    internal void SetProvider(string name) => Set(TrackingProvider, name);
    internal void SetEyeTrackingEnabled(bool enabled) => Set(EyeTrackingEnabled, enabled);
    internal void SetFaceTrackingEnabled(bool enabled) => Set(FaceTrackingEnabled, enabled);
    internal void SetVisemesEnabled(bool enabled) => Set(VisemesEnabled, enabled);
    internal void SetVisemesMicrophone(string device) => Set(VisemesMicrophone, device);
    internal void SetVisemesNoiseSuppression(bool enabled) => Set(VisemesNoiseSuppression, enabled);
    internal void SetVisemesNoiseThreshold(float threshold) => Set(VisemesNoiseThreshold, threshold);
    internal void SetVRSEnabled(bool enabled) => Set(VRSEnabled, enabled);
    internal void SetVRSArea(int area) => Set(VRSArea, area);
    internal void SetVRSStrength(FoveationStrength strength) => Set(VRSStrength, strength);
    internal void SetVRSDebugVisualization(bool enabled) => Set(VRSDebugVisualization, enabled);
    internal void SetAutoMapBlendShapes(bool enabled) => Set(AutoMapBlendShapes, enabled);

    /// <summary>
    /// The value is stored before the save, so the file holds the new value rather than the old
    /// one.
    /// </summary>
    private void Set<T>(MelonPreferences_Entry<T> entry, T value)
    {
        entry.Value = value;
        category.SaveToFile(false);
    }
}
