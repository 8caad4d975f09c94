/*
 * Stand-in for OVRLipSync, a native lip-sync library with a C# wrapper, which cannot be had here.
 * It keeps the wrapper's calls (version, Initialize, contexts, signals, ProcessFrame, Frame) but
 * not the library's analysis: ProcessFrame turns a frame's loudness into weights, silence for a
 * quiet frame and open-mouth visemes in proportion to loudness otherwise, the share of the
 * sibilant viseme following how often the signal crosses zero; VisemeSmoothing blends each
 * frame's weights with the last ones.
 */
public static class OVRLipSync
{
    public const int VisemeCount = 15;

    private const float QuietDb = -60f;
    private const float LoudDb = -10f;

    private static readonly Dictionary<uint, Context> Contexts = new();
    private static bool initialized;
    private static uint nextContext = 1;

    public enum Result
    {
        Success = 0,
        CannotCreateContext = -2201,
        InvalidParam = -2202,
    }

    public enum ContextProviders
    {
        Original,
        Enhanced,
    }

    public enum Signals
    {
        VisemeSmoothing = 3,
    }

    public enum VisemeTypes
    {
        Silence,
        SoundPP,
        SoundFF,
        SoundTH,
        SoundDD,
        SoundKK,
        SoundCH,
        SoundSS,
        SoundNN,
        SoundRR,
        SoundAA,
        SoundE,
        SoundIH,
        SoundOH,
        SoundOU,
    }

    public class Frame
    {
        public float[] Visemes = new float[VisemeCount];

        public void Reset() => Array.Clear(Visemes, 0, VisemeCount);
    }

    private sealed class Context
    {
        internal readonly float[] Visemes = new float[VisemeCount];
        internal float Smoothing;
        internal int Frames;
    }

    public static string GetVersion() => "1.0.0 (stand-in)";

    public static Result Initialize(int sampleRate, int bufferSize)
    {
        if (sampleRate <= 0 || bufferSize <= 0)
            return Result.InvalidParam;
        initialized = true;
        return Result.Success;
    }

    public static Result CreateContext(ref uint context, ContextProviders provider, int sampleRate = 0, bool enableAcceleration = false)
    {
        if (!initialized)
            return Result.CannotCreateContext;
        context = nextContext++;
        Contexts[context] = new Context();
        return Result.Success;
    }

    public static Result DestroyContext(uint context) => Contexts.Remove(context) ? Result.Success : Result.InvalidParam;

    public static Result SendSignal(uint context, Signals signal, int arg1, int arg2)
    {
        if (!Contexts.TryGetValue(context, out var state))
            return Result.InvalidParam;
        if (signal == Signals.VisemeSmoothing)
            state.Smoothing = Math.Clamp(arg1, 1, 100) / 100f;
        return Result.Success;
    }

    public static Result ProcessFrame(uint context, float[] audioBuffer, Frame frame, bool stereo = true)
    {
        if (!Contexts.TryGetValue(context, out var state) || audioBuffer == null || frame == null)
            return Result.InvalidParam;

        // Mono frames only: the stand-in reads every sample as one channel.
        float squares = 0f;
        var crossings = 0;
        for (var i = 0; i < audioBuffer.Length; i++)
        {
            squares += audioBuffer[i] * audioBuffer[i];
            if (i > 0 && audioBuffer[i - 1] < 0f != audioBuffer[i] < 0f)
                crossings++;
        }
        var rms = MathF.Sqrt(squares / Math.Max(1, audioBuffer.Length));
        var db = rms > 0f ? 20f * MathF.Log10(rms) : QuietDb;
        var loudness = Math.Clamp((db - QuietDb) / (LoudDb - QuietDb), 0f, 1f);
        // A noisy, often-crossing signal reads as a hiss (SS); a tonal one as open vowels.
        var hiss = Math.Clamp(crossings / (float)Math.Max(1, audioBuffer.Length) * 4f, 0f, 1f);

        var target = new float[VisemeCount];
        target[(int)VisemeTypes.Silence] = 1f - loudness;
        target[(int)VisemeTypes.SoundSS] = loudness * hiss;
        target[(int)VisemeTypes.SoundAA] = loudness * (1f - hiss) * 0.6f;
        target[(int)VisemeTypes.SoundOH] = loudness * (1f - hiss) * 0.4f;

        for (var i = 0; i < VisemeCount; i++)
        {
            state.Visemes[i] = state.Frames == 0 ? target[i] : state.Visemes[i] * state.Smoothing + target[i] * (1f - state.Smoothing);
            frame.Visemes[i] = state.Visemes[i];
        }
        state.Frames++;
        return Result.Success;
    }
}
