/*
 * Builds the in-game settings menu as a root page with six sub-pages: tracking provider, eye
 * tracking, face tracking, visemes, foveated rendering and avatar. Each control starts from the
 * stored value in Core.Instance.PreferencesManager and writes changes back through that manager's
 * setters. The provider and microphone lists are rebuilt in place after every selection, so the
 * green highlight follows the stored choice. The provider info labels are rewritten whenever the
 * Tracking Provider page is opened.
 */
using BoneLib.BoneMenu;
using EyeTracking.VRS;
using UnityEngine;

namespace EyeTracking.BoneMenu;

internal class BoneMenuManager
{
    #region Constants

    /// <summary>
    /// Label for the first microphone entry; the device value saved for it is an empty string, not
    /// this text.
    /// </summary>
    private const string DefaultMicrophoneName = "Default";

    #endregion

    #region Private Properties

    /// <summary>
    /// Eye Tracking - main page
    /// </summary>
    private Page Page { get; }

    /// <summary>
    /// Tracking Provider - first page in the main page
    /// </summary>
    private Page TrackingProvider { get; }
    /// <summary>
    /// Emptied and refilled by CreateProvidersList each time a provider is picked.
    /// </summary>
    private Page SwitchTrackingProvider { get; set; }
    /// <summary>
    /// These entries are label-only, since their action is null; UpdateCurrentProviderInfo rewrites
    /// their text.
    /// </summary>
    private FunctionElement CurrentProvider { get; set; }
    private FunctionElement IsLoaded { get; set; }
    private FunctionElement SupportsEye { get; set; }
    private FunctionElement SupportsFace { get; set; }

    /// <summary>
    /// Eye Tracking - second page in the main page
    /// </summary>
    private Page EyeTracking { get; }

    private BoolElement EyeTrackingEnabled { get; set; }

    /// <summary>
    /// Face Tracking - third page in the main page
    /// </summary>
    private Page FaceTracking { get; }

    private BoolElement FaceTrackingEnabled { get; set; }

    /// <summary>
    /// Visemes - fourth page in the main page
    /// </summary>
    private Page Visemes { get; }

    private BoolElement VisemesEnabled { get; set; }

    /// <summary>
    /// Microphone - first page in Visemes
    /// </summary>
    private Page Microphone { get; set; }

    private BoolElement NoiseSuppression { get; set; }
    private FloatElement NoiseThreshold { get; set; }

    /// <summary>
    /// Foveated Rendering - fifth page in the main page
    /// </summary>
    private Page FoveatedRendering { get; }

    private BoolElement FoveatedRenderingEnabled { get; set; }
    private IntElement FoveatedRenderingArea { get; set; }
    private EnumElement FoveatedRenderingStrength { get; set; }
    private BoolElement FoveatedRenderingVisualization { get; set; }

    /// <summary>
    /// Avatar - sixth page in the main page
    /// </summary>
    private Page Avatar { get; }

    private BoolElement AutoMapBlendShapes { get; set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Core.Instance and its TrackingProviderManager and PreferencesManager must already exist,
    /// because the Create methods read them while the pages are built.
    /// </summary>
    internal BoneMenuManager()
    {
        // Eye Tracking - main page
        Page = Page.Root.CreatePage("Eye Tracking", Color.green, 0, true);
        TrackingProvider = Page.CreatePage("Tracking Provider", Color.cyan, 0, true);
        CreateTrackingProviderOptions(TrackingProvider);
        EyeTracking = Page.CreatePage("Eye Tracking", Color.magenta, 0, true);
        CreateEyeTrackingOptions(EyeTracking);
        FaceTracking = Page.CreatePage("Face Tracking", Color.yellow, 0, true);
        CreateFaceTrackingOptions(FaceTracking);
        Visemes = Page.CreatePage("Visemes", Color.blue, 0, true);
        CreateVisemesOptions(Visemes);
        FoveatedRendering =
            Page.CreatePage("Foveated Rendering", Color.green, 0, true);
        CreateFoveatedRenderingOptions(FoveatedRendering);
        Avatar = Page.CreatePage("Avatar", Color.red, 0, true);
        CreateAvatarOptions(Avatar);
        // The handler is subscribed only after all the label elements exist, so
        // UpdateCurrentProviderInfo never runs before they are set. Reopening the page shows the
        // provider state as it is at that moment.
        Menu.OnPageOpened += page =>
        {
            if (page == TrackingProvider)
                UpdateCurrentProviderInfo();
        };
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The labels read the current provider's members without a null check, so a provider must
    /// already be selected when the menu is built.
    /// </summary>
    private void CreateTrackingProviderOptions(Page page)
    {
        SwitchTrackingProvider =
            page.CreatePage("Switch Tracking Provider", Color.cyan, 0, true);
        CreateProvidersList(SwitchTrackingProvider);

        var currentProvider = Core.Instance.TrackingProviderManager.CurrentProvider;
        CurrentProvider = page.CreateFunction("Current: " + currentProvider.Name,
            Color.white, null);
        IsLoaded = page.CreateFunction("Is Loaded: " + currentProvider.IsLoaded,
            Color.white, null);
        SupportsEye = page.CreateFunction(
            "Supports Eye: " + currentProvider.SupportsEye, Color.white,
            null);
        SupportsFace = page.CreateFunction(
            "Supports Face: " + currentProvider.SupportsFace, Color.white,
            null);

        // Each provider gets a page of its own, named after it, for its own settings.
        foreach (var provider in Core.Instance.TrackingProviderManager.Providers)
            provider.CreateMenu(page.CreatePage(provider.Name, Color.cyan, 0, true));
    }

    /// <summary>
    /// RemoveAll clears the old entries, then each provider gets an entry, coloured green when its
    /// name equals the current provider's name. Clicking an entry selects that provider by name,
    /// rebuilds this list so the green mark follows whatever CurrentProvider is after the call, and
    /// refreshes the info labels.
    /// </summary>
    private void CreateProvidersList(Page page)
    {
        page.RemoveAll();
        foreach (var provider in Core.Instance.TrackingProviderManager.Providers)
        {
            // Copied into a local so that each entry's click handler keeps its own name.
            var providerName = provider.Name;
            var isCurrentProvider = Core.Instance.TrackingProviderManager.CurrentProvider?.Name ==
                                    providerName;
            page.CreateFunction(providerName,
                isCurrentProvider ? Color.green : Color.white,
                () =>
                {
                    Core.Instance.TrackingProviderManager.SelectProvider(
                        providerName);
                    CreateProvidersList(page);
                    UpdateCurrentProviderInfo();
                });
        }
    }

    /// <summary>
    /// Writes to the labels created in CreateTrackingProviderOptions, so it must not run before
    /// them.
    /// </summary>
    private void UpdateCurrentProviderInfo()
    {
        var currentProvider = Core.Instance.TrackingProviderManager.CurrentProvider;
        CurrentProvider.ElementName = "Current: " + currentProvider.Name;
        IsLoaded.ElementName = "Is Loaded: " + currentProvider.IsLoaded;
        SupportsEye.ElementName = "Supports Eye: " + currentProvider.SupportsEye;
        SupportsFace.ElementName = "Supports Face: " + currentProvider.SupportsFace;
    }


    private void CreateEyeTrackingOptions(Page page)
    {
        var preferences = Core.Instance.PreferencesManager;
        // The toggle starts from the stored value read at construction, and each change is saved
        // through the preferences setter.
        EyeTrackingEnabled = page.CreateBool("Enabled", Color.white,
            preferences.EyeTrackingEnabled.Value, enabled =>
            {
                preferences.SetEyeTrackingEnabled(enabled);
            });
    }

    private void CreateFaceTrackingOptions(Page page)
    {
        var preferences = Core.Instance.PreferencesManager;
        FaceTrackingEnabled = page.CreateBool("Enabled", Color.white,
            preferences.FaceTrackingEnabled.Value, enabled =>
            {
                preferences.SetFaceTrackingEnabled(enabled);
            });
    }

    private void CreateVisemesOptions(Page page)
    {
        var preferences = Core.Instance.PreferencesManager;
        VisemesEnabled = page.CreateBool("Enabled", Color.white, preferences.VisemesEnabled.Value,
            enabled =>
            {
                preferences.SetVisemesEnabled(enabled);
            });
        Microphone = page.CreatePage("Microphone", Color.cyan, 0, true);
        CreateMicrophoneList(Microphone);
        NoiseSuppression = page.CreateBool("Noise Suppression", Color.white,
            preferences.VisemesNoiseSuppression.Value, enabled =>
            {
                preferences.SetVisemesNoiseSuppression(enabled);
            });
        // Steps by 1 between 0 and 40; for example, one press up from 10 gives 11, which is saved
        // at once.
        NoiseThreshold = page.CreateFloat("Noise Threshold", Color.white,
            preferences.VisemesNoiseThreshold.Value, 1, 0, 40, threshold =>
            {
                preferences.SetVisemesNoiseThreshold(threshold);
            });
    }

    /// <summary>
    /// Follows the same rebuild pattern as CreateProvidersList: it clears the page, adds a Refresh
    /// entry, then adds one entry per device, with the stored microphone shown in green. Devices is
    /// read again on every rebuild, so Refresh shows the list as it stands at that moment.
    /// </summary>
    private void CreateMicrophoneList(Page page)
    {
        page.RemoveAll();
        page.CreateFunction("Refresh", Color.yellow, () => CreateMicrophoneList(page));

        // The shown label and the saved value can differ: name is displayed, while device is
        // compared with VisemesMicrophone and saved into it.
        void AddMicrophone(string name, string device)
        {
            var isCurrentDevice =
                Core.Instance.PreferencesManager.VisemesMicrophone.Value ==
                device;
            page.CreateFunction(name,
                isCurrentDevice ? Color.green : Color.white,
                () =>
                {
                    Core.Instance.PreferencesManager.SetVisemesMicrophone(device);
                    CreateMicrophoneList(page);
                });
        }

        // This entry is green whenever VisemesMicrophone is empty; each real device uses its name
        // as both the label and the saved value.
        AddMicrophone(DefaultMicrophoneName, "");
        foreach (var name in global::EyeTracking.Visemes.MicrophoneInput.Devices)
            AddMicrophone(name, name);
    }

    private void CreateFoveatedRenderingOptions(Page page)
    {
        var preferences = Core.Instance.PreferencesManager;
        FoveatedRenderingEnabled =
            page.CreateBool("Enabled", Color.white, preferences.VRSEnabled.Value,
                enabled =>
                {
                    preferences.SetVRSEnabled(enabled);
                });
        // Steps by 2 between 10 and 70; for example, one press up from 30 gives 32.
        FoveatedRenderingArea = page.CreateInt("Area", Color.white,
            preferences.VRSArea.Value, 2, VRSManager.MinArea, VRSManager.MaxArea,
            area =>
            {
                preferences.SetVRSArea(area);
            });
        // The callback receives the choice as Enum, so it is cast back to FoveationStrength before
        // saving.
        FoveatedRenderingStrength = page.CreateEnum("Strength", Color.white,
            preferences.VRSStrength.Value, strength =>
            {
                preferences.SetVRSStrength((FoveationStrength)strength);
            });
        // Unlike the other toggles, this one also passes the new state to VRSManager.SetDebugView
        // straight away, besides saving it.
        FoveatedRenderingVisualization = page.CreateBool("Visualization", Color.white,
            preferences.VRSDebugVisualization.Value, enabled =>
            {
                preferences.SetVRSDebugVisualization(enabled);
                Core.Instance.VRSManager.SetDebugView(enabled);
            });
    }

    private void CreateAvatarOptions(Page page)
    {
        var preferences = Core.Instance.PreferencesManager;
        AutoMapBlendShapes = page.CreateBool("Auto Map Blend Shapes", Color.white,
            preferences.AutoMapBlendShapes.Value,
            enabled =>
            {
                preferences.SetAutoMapBlendShapes(enabled);
            });
    }

    #endregion
}
