/*
 * Each Update reads the user's preferences, starts or restarts microphone capture and an
 * OVRLipSync context when the chosen device changes, then passes every frame it can read through
 * the noise suppressor into OVRLipSync. After at least one successful frame, the latest weights
 * are copied into Tracking.VisemeData. Nothing runs unless the constructor initialized OVRLipSync,
 * and HasFailed blocks further start attempts until the device setting changes. Stop releases the
 * microphone and context and clears the viseme data.
 */
namespace EyeTracking.Visemes
{
    /// <summary>
    /// Real-time microphone -> OVRLipSync -> VisemeData.
    /// </summary>
    internal class VisemesManager
    {
        /// <summary>
        /// Used for Initialize, the microphone buffer and the samples array, so each read holds
        /// exactly one ProcessFrame input.
        /// </summary>
        private const int FrameSize = 1024;
        private const int DefaultSampleRate = 48000;
        private const int VisemeSmoothing = 70;

        private readonly MicrophoneInput microphone = new MicrophoneInput();
        private readonly NoiseSuppressor suppressor = new NoiseSuppressor();
        private readonly float[] samples = new float[FrameSize];
        /// <summary>
        /// Reused across calls, so it keeps the last analysis result between updates.
        /// </summary>
        private readonly OVRLipSync.Frame frame = new OVRLipSync.Frame();

        /// <summary>
        /// Zero means no context exists; IsActive and Stop both rely on this.
        /// </summary>
        private uint context;
        /// <summary>
        /// Null means visemes are disabled; an empty device is logged as the default microphone.
        /// </summary>
        private string activeDevice;

        internal bool IsAvailable { get; private set; }
        internal bool IsActive => context != 0 && microphone.IsRecording;
        internal bool HasFailed { get; private set; }

        internal VisemesManager()
        {
            try
            {
                string version = OVRLipSync.GetVersion();
                // An empty version is treated as the library being absent, leaving IsAvailable
                // false without a warning.
                if (string.IsNullOrEmpty(version))
                    return;

                OVRLipSync.Result result = OVRLipSync.Initialize(DefaultSampleRate, FrameSize);
                if (result != OVRLipSync.Result.Success)
                {
                    Core.Instance.LoggerInstance.Warning($"OVRLipSync failed to initialize: {result}");
                    return;
                }

                IsAvailable = true;
                Core.Instance.LoggerInstance.Msg("OVRLipSync version: " + version);
            }
            catch (Exception e)
            {
                IsAvailable = false;
                Core.Instance.LoggerInstance.Warning("OVRLipSync is not available: " + e.Message);
            }
        }

        internal void Update()
        {
            if (!IsAvailable) return;

            UserData.PreferencesManager preferences = Core.Instance.PreferencesManager;
            if (!preferences.VisemesEnabled.Value)
            {
                // Stop runs only on the first disabled update, not on every update while disabled.
                if (activeDevice != null) Stop();
                activeDevice = null;
                return;
            }

            string device = preferences.VisemesMicrophone.Value;
            if (device != activeDevice)
            {
                Stop();
                // A new device gets a fresh start attempt even if the previous one failed.
                HasFailed = false;
                activeDevice = device;
            }

            if (!IsActive && !HasFailed)
                Start(device);

            if (!IsActive) return;

            // Copied every update so setting changes apply without restarting capture.
            suppressor.SuppressionEnabled = preferences.VisemesNoiseSuppression.Value;
            suppressor.ThresholdDb = preferences.VisemesNoiseThreshold.Value;

            bool processed = false;
            while (microphone.TryRead(samples))
            {
                suppressor.Process(samples);

                // The shared frame is overwritten on each call, so only the last result is written
                // below.
                OVRLipSync.Result result = OVRLipSync.ProcessFrame(context, samples, frame, false);
                if (result == OVRLipSync.Result.Success) processed = true;
            }

            // If nothing was processed, the previous viseme values stay in place.
            if (processed)
                WriteVisemes();
        }

        private void Start(string device)
        {
            if (!microphone.Start(device, FrameSize))
            {
                HasFailed = true;
                Core.Instance.LoggerInstance.Warning($"Failed to start microphone '{(string.IsNullOrEmpty(device) ? "Default" : device)}'");
                return;
            }

            // The Enhanced provider is tried first and Original is the fallback.
            OVRLipSync.Result result = OVRLipSync.CreateContext(ref context, OVRLipSync.ContextProviders.Enhanced, microphone.SampleRate, true);
            if (result != OVRLipSync.Result.Success)
                result = OVRLipSync.CreateContext(ref context, OVRLipSync.ContextProviders.Original, microphone.SampleRate, true);

            if (result != OVRLipSync.Result.Success)
            {
                Core.Instance.LoggerInstance.Error($"Failed to create lip sync context: {result}");
                // Resetting to zero keeps IsActive false and stops Stop from destroying a handle
                // that was never created.
                context = 0;
                microphone.Stop();
                HasFailed = true;
                return;
            }

            OVRLipSync.SendSignal(context, OVRLipSync.Signals.VisemeSmoothing, VisemeSmoothing, 0);
            // Uses the microphone's real sample rate, which may differ from DefaultSampleRate.
            suppressor.Reset(microphone.SampleRate);
            frame.Reset();
        }

        private void Stop()
        {
            microphone.Stop();
            if (context != 0) OVRLipSync.DestroyContext(context);
            context = 0;
            frame.Reset();
            Tracking.VisemeData.Reset();
        }

        private void WriteVisemes()
        {
            // Each weight is read at the index given by its VisemeTypes value.
            float[] visemes = frame.Visemes;
            Data.VisemeData data = Tracking.VisemeData;
            data.Sil = visemes[(int)OVRLipSync.VisemeTypes.Silence];
            data.PP = visemes[(int)OVRLipSync.VisemeTypes.SoundPP];
            data.FF = visemes[(int)OVRLipSync.VisemeTypes.SoundFF];
            data.TH = visemes[(int)OVRLipSync.VisemeTypes.SoundTH];
            data.DD = visemes[(int)OVRLipSync.VisemeTypes.SoundDD];
            data.KK = visemes[(int)OVRLipSync.VisemeTypes.SoundKK];
            data.CH = visemes[(int)OVRLipSync.VisemeTypes.SoundCH];
            data.SS = visemes[(int)OVRLipSync.VisemeTypes.SoundSS];
            data.NN = visemes[(int)OVRLipSync.VisemeTypes.SoundNN];
            data.RR = visemes[(int)OVRLipSync.VisemeTypes.SoundRR];
            data.AA = visemes[(int)OVRLipSync.VisemeTypes.SoundAA];
            data.E = visemes[(int)OVRLipSync.VisemeTypes.SoundE];
            data.IH = visemes[(int)OVRLipSync.VisemeTypes.SoundIH];
            data.OH = visemes[(int)OVRLipSync.VisemeTypes.SoundOH];
            data.OU = visemes[(int)OVRLipSync.VisemeTypes.SoundOU];
        }
    }
}
