/*
 * The tracking data shared by the providers, which write it, and the avatar, rig and foveated
 * rendering, which read it. Each data object is created once and never replaced, because the
 * providers' handlers capture it when they bind. EyeEnabled and FaceEnabled tell whether that data
 * should drive anything: the preference is on and the current provider is loaded and supports it.
 */
using EyeTracking.Data;

namespace EyeTracking;

public static class Tracking
{
    public static EyeData EyeData { get; } = new();
    public static FaceData FaceData { get; } = new();
    public static VisemeData VisemeData { get; } = new();

    public static bool EyeEnabled => Core.Instance.PreferencesManager.EyeTrackingEnabled.Value
        && Core.Instance.TrackingProviderManager?.CurrentProvider is { IsLoaded: true, SupportsEye: true };

    public static bool FaceEnabled => Core.Instance.PreferencesManager.FaceTrackingEnabled.Value
        && Core.Instance.TrackingProviderManager?.CurrentProvider is { IsLoaded: true, SupportsFace: true };

    /// <summary>
    /// Puts the eye and face data back to their starting values, as a stopped provider leaves them.
    /// Visemes are not tracking data of a provider and are left alone.
    /// </summary>
    public static void Reset()
    {
        EyeData.Reset();
        FaceData.Reset();
    }
}
