/*
 * Stand-in for Unity's microphone (a device) and AudioClip. The devices are the 16-bit PCM mono
 * WAV files in the folder the host names, each called by its file name without extension; what a
 * device hears is its file, played on in a loop. Start records the named device, or the first one
 * for the default, into a clip of the requested length in real time: GetPosition follows the
 * clock, and GetData reads the samples recorded at each clip position, wrapping round the clip's
 * end.
 */
using System.Diagnostics;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public static class Microphone
{
    private static readonly Dictionary<string, AudioClip> Recordings = new();

    /// <summary>The folder whose WAV files are the devices, set by the host.</summary>
    public static string DeviceFolder { get; set; }

    public static string[] devices => DeviceFolder == null || !Directory.Exists(DeviceFolder)
        ? Array.Empty<string>()
        : Directory.GetFiles(DeviceFolder, "*.wav").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name, StringComparer.Ordinal).ToArray();

    public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
    {
        var sound = Read(deviceName);
        minFreq = maxFreq = sound?.Rate ?? 0;
    }

    /// <summary>Starts recording; null when the device is missing or its file is not 16-bit PCM mono.</summary>
    public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
    {
        var sound = Read(deviceName);
        if (sound == null)
            return null;
        var clip = new AudioClip(sound.Value.Samples, sound.Value.Rate, loop, lengthSec * frequency, frequency);
        Recordings[Resolve(deviceName)] = clip;
        return clip;
    }

    public static void End(string deviceName)
    {
        var device = Resolve(deviceName);
        if (device != null && Recordings.Remove(device, out var clip))
            clip.Stop();
    }

    public static bool IsRecording(string deviceName)
        => Resolve(deviceName) is { } device && Recordings.ContainsKey(device);

    public static int GetPosition(string deviceName)
        => Resolve(deviceName) is { } device && Recordings.TryGetValue(device, out var clip) ? clip.Position : 0;

    /// <summary>The device a name stands for: null or empty is the first device.</summary>
    private static string Resolve(string deviceName)
    {
        var names = devices;
        return string.IsNullOrEmpty(deviceName) ? names.FirstOrDefault() : names.Contains(deviceName) ? deviceName : null;
    }

    private static (int Rate, float[] Samples)? Read(string deviceName)
    {
        var device = Resolve(deviceName);
        if (device == null)
            return null;
        try
        {
            using var reader = new BinaryReader(File.OpenRead(Path.Combine(DeviceFolder, device + ".wav")));
            if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                return null;
            var rate = 0;
            while (reader.BaseStream.Length - reader.BaseStream.Position >= 8)
            {
                var chunk = new string(reader.ReadChars(4));
                var size = (int)Math.Min((uint)reader.ReadInt32(), reader.BaseStream.Length - reader.BaseStream.Position);
                var start = reader.BaseStream.Position;
                if (chunk == "fmt ")
                {
                    var format = reader.ReadInt16();
                    var channels = reader.ReadInt16();
                    rate = reader.ReadInt32();
                    reader.ReadBytes(6);
                    if (format != 1 || channels != 1 || reader.ReadInt16() != 16)
                        return null;
                }
                else if (chunk == "data" && rate > 0)
                {
                    var samples = new float[size / 2];
                    for (var i = 0; i < samples.Length; i++)
                        samples[i] = reader.ReadInt16() / 32768f;
                    return samples.Length > 0 ? (rate, samples) : null;
                }
                reader.BaseStream.Position = start + size + (size & 1);
            }
        }
        catch (IOException)
        {
        }
        return null;
    }
}

public sealed class AudioClip : Object
{
    private readonly float[] sound;
    private readonly int soundRate;
    private readonly bool loop;
    private readonly Stopwatch clock = Stopwatch.StartNew();

    internal AudioClip(float[] sound, int soundRate, bool loop, int samples, int frequency)
    {
        this.sound = sound;
        this.soundRate = soundRate;
        this.loop = loop;
        this.samples = samples;
        this.frequency = frequency;
    }

    public int samples { get; }
    public int frequency { get; }

    /// <summary>How many samples have been recorded since Start; a clip that does not loop stops
    /// when it is full.</summary>
    private long Recorded
    {
        get
        {
            var recorded = (long)(clock.Elapsed.TotalSeconds * frequency);
            return loop ? recorded : Math.Min(recorded, samples);
        }
    }

    internal int Position => (int)(Recorded % samples);

    internal void Stop() => clock.Stop();

    public bool GetData(Il2CppStructArray<float> data, int offsetSamples)
    {
        var recorded = Recorded;
        for (var i = 0; i < data.Length; i++)
        {
            var position = (offsetSamples + i) % samples;
            // The last sample recorded at this position: the clip keeps only the newest lap.
            var behind = recorded - 1 - position;
            var sample = behind < 0 ? -1 : position + behind / samples * samples;
            data[i] = sample < 0 ? 0f : sound[sample * soundRate / frequency % sound.Length];
        }
        return true;
    }
}
