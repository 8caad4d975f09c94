/*
 * Entry point of the mod. On initialization it publishes itself as the shared instance and builds
 * the preferences, tracking-provider, viseme, foveated-rendering and menu managers. Every frame it
 * updates them in a fixed order, and on each scene initialization it lets the foveated-rendering
 * manager refresh.
 */
using EyeTracking.TrackingProvider;
using EyeTracking.UserData;
using EyeTracking.Visemes;
using EyeTracking.VRS;
using EyeTracking.BoneMenu;
using MelonLoader;

[assembly: MelonInfo(typeof(EyeTracking.Core), "EyeTracking", "1.0.0", "EyeTracking")]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]

namespace EyeTracking
{
    internal class Core : MelonMod
    {
        internal static Core Instance { get; private set; }

        internal PreferencesManager PreferencesManager { get; private set; }
        internal TrackingProviderManager TrackingProviderManager { get; private set; }
        internal VisemesManager VisemesManager { get; private set; }
        internal VRSManager VRSManager { get; private set; }
        internal BoneMenuManager BoneMenuManager { get; private set; }

        public override void OnInitializeMelon()
        {
            // Set before any manager is built because their constructors reach back through
            // Core.Instance; VRSManager, for example, logs through it.
            Instance = this;

            PreferencesManager = new PreferencesManager();
            TrackingProviderManager = new TrackingProviderManager();
            VisemesManager = new VisemesManager();
            VRSManager = new VRSManager();
            BoneMenuManager = new BoneMenuManager();
        }

        public override void OnUpdate()
        {
            // The tracking provider runs before VRSManager.Update, which reads Tracking.EyeData in
            // the same frame.
            TrackingProviderManager.Update();
            VisemesManager.Update();
            VRSManager.Update();
        }

        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            VRSManager.SceneLoaded();
        }
    }
}
