/*
 * Tests lip-sync visemes end to end, and the noise gate on its own. Session writes WAV files into
 * a fresh folder and points Microphone.DeviceFolder at it before the mod starts, so each file
 * becomes a device named after it. Frames then carry that audio into Tracking.VisemeData and the
 * avatar's blend shapes. The NoiseSuppressor tests feed 10 ms frames of 80 samples at 8 kHz, with
 * a phase carried by ref so that calls in a row continue one tone.
 */
using BoneLib.BoneMenu;
using Example;
using EyeTracking.Visemes;
using UnityEngine;
using Xunit;

namespace EyeTracking.Tests;

public class VisemeTests
{
    private const int Rate = 16000;

    /// <summary>A quiet hiss with bursts of a voiced tone, as speech through a microphone.</summary>
    private static float[] Speech()
    {
        // Seed 1 makes the hiss the same on every run.
        var random = new Random(1);
        var samples = new float[2 * Rate];
        for (var i = 0; i < samples.Length; i++)
        {
            // Each 4000-sample quarter second at 16 kHz is voiced for its first 2000 samples. So
            // 125 ms of a 180 Hz tone plus a 540 Hz tone alternate with 125 ms of hiss within
            // ±0.002.
            var voiced = i % (Rate / 4) < Rate / 8;
            samples[i] = (float)(random.NextDouble() - 0.5) * 0.004f
                + (voiced ? 0.4f * MathF.Sin(2 * MathF.PI * 180 * i / Rate) + 0.1f * MathF.Sin(2 * MathF.PI * 540 * i / Rate) : 0f);
        }
        return samples;
    }

    private static void WriteWav(string path, float[] samples)
    {
        using var writer = new BinaryWriter(File.Create(path));
        // A 44-byte header for 16-bit mono PCM: the RIFF size is 36 plus the data bytes, the byte
        // rate is twice the sample rate, and the block align is 2. BinaryWriter writes
        // little-endian, as WAV expects.
        writer.Write("RIFF"u8);
        writer.Write(36 + samples.Length * 2);
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(Rate);
        writer.Write(Rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(samples.Length * 2);
        // Samples are scaled by 32767 and the cast truncates, so 0.4 becomes 13106.
        foreach (var sample in samples)
            writer.Write((short)(sample * 32767));
    }

    private static ModSession Session()
    {
        var devices = Directory.CreateTempSubdirectory("microphones").FullName;
        WriteWav(Path.Combine(devices, "speech.wav"), Speech());
        WriteWav(Path.Combine(devices, "silence.wav"), new float[Rate]);
        // Set before the session is created, so the mod starts with these two devices;
        // ModSession.Dispose clears it again.
        Microphone.DeviceFolder = devices;
        return new ModSession();
    }

    private static Page Microphones => ModSession.Page("Eye Tracking", "Visemes", "Microphone");

    private static void Choose(string device) => ModSession.Element<FunctionElement>(Microphones, device).Press();

    /// <summary>Runs frames for about 700 ms of microphone time; returns the largest AA seen.</summary>
    private static float Run(ModSession session)
    {
        var largest = 0f;
        for (var i = 0; i < 40; i++)
        {
            Thread.Sleep(15);
            session.Frames();
            largest = Math.Max(largest, Tracking.VisemeData.AA);
        }
        return largest;
    }

    [Fact]
    public void Speech_from_the_chosen_microphone_reaches_the_viseme_data_and_the_avatar_and_silence_does_not()
    {
        using var session = Session();
        // Visemes start off, so one press turns them on.
        ModSession.Element<BoolElement>(ModSession.Page("Eye Tracking", "Visemes"), "Enabled").Press();
        Choose("speech");

        // Only the peak is checked, since voiced and hiss stretches alternate every 125 ms.
        Assert.True(Run(session) > 0.1f);
        Assert.Contains("vrc.v_aa", Scene.Weights(session.Scene.AvatarRenderer).Keys);

        Choose("silence");
        Run(session);
        var visemes = Tracking.VisemeData;
        // Silence settles on Sil at 1 and the other four at 0, and vrc.v_sil is the avatar's only
        // vrc shape left.
        Assert.Equal(1f, visemes.Sil);
        Assert.Equal(0f, visemes.AA + visemes.OH + visemes.SS + visemes.E);
        Assert.Equal(new[] { "vrc.v_sil" }, Scene.Weights(session.Scene.AvatarRenderer).Keys.Where(name => name.StartsWith("vrc")));
    }

    [Fact]
    public void The_microphone_list_saves_the_choice_restarts_capture_and_refreshes_and_off_stops_it()
    {
        using var session = Session();
        var enabled = ModSession.Element<BoolElement>(ModSession.Page("Eye Tracking", "Visemes"), "Enabled");
        enabled.Press();
        session.Frames();
        // A null device means the default one, which is recording once visemes are on.
        Assert.True(Microphone.IsRecording(null));
        // Refresh and Default come first, then one entry per WAV file.
        Assert.Equal(new[] { "Refresh", "Default", "silence", "speech" }, Microphones.Elements.Select(element => element.ElementName));
        Assert.Equal(Color.green, ModSession.Element<FunctionElement>(Microphones, "Default").ElementColor);

        Choose("speech");
        session.Frames();
        Assert.Equal("speech", session.Core.PreferencesManager.VisemesMicrophone.Value);
        Assert.Equal(Color.green, ModSession.Element<FunctionElement>(Microphones, "speech").ElementColor);
        Assert.True(Microphone.IsRecording("speech") && !Microphone.IsRecording("silence"));

        // A file added after start shows in the list once Refresh is pressed.
        File.Copy(Path.Combine(Microphone.DeviceFolder, "silence.wav"), Path.Combine(Microphone.DeviceFolder, "later.wav"));
        ModSession.Element<FunctionElement>(Microphones, "Refresh").Press();
        Assert.Contains("later", Microphones.Elements.Select(element => element.ElementName));

        Run(session);
        // Switching off stops capture and leaves AA and Sil at 0.
        enabled.Press();
        session.Frames();
        Assert.False(Microphone.IsRecording("speech"));
        Assert.Equal(0f, Tracking.VisemeData.AA + Tracking.VisemeData.Sil);
    }

    private static float[] Tone(float amplitude, int frames, ref int phase)
    {
        // 80 samples at 8000 Hz are 10 ms; phase keeps counting across calls, so the 400 Hz tone
        // has no jump between them.
        var samples = new float[frames * 80];
        for (var i = 0; i < samples.Length; i++, phase++)
            samples[i] = amplitude * MathF.Sin(2 * MathF.PI * 400 * phase / 8000f);
        return samples;
    }

    private static NoiseSuppressor Process(NoiseSuppressor suppressor, float amplitude, int frames, ref int phase)
    {
        var samples = Tone(amplitude, frames, ref phase);
        for (var frame = 0; frame < frames; frame++)
            suppressor.Process(samples.AsSpan(frame * 80, 80).ToArray());
        return suppressor;
    }

    [Fact]
    public void The_noise_gate_opens_above_the_floor_plus_threshold_holds_then_closes_and_its_floor_falls_fast_and_rises_slowly()
    {
        var suppressor = new NoiseSuppressor();
        suppressor.Reset(8000);
        var phase = 0;

        // 10 ms frames of a quiet tone set the floor near -43 dB; 5 dB louder stays under the threshold.
        Process(suppressor, 0.01f, 10, ref phase);
        var floor = suppressor.NoiseFloorDb;
        Assert.InRange(floor, -44f, -42f);
        Process(suppressor, 0.0178f, 1, ref phase);
        Assert.False(suppressor.IsOpen);

        // A 0.1 tone is about -23 dB RMS, some 20 dB over the floor, so it opens the gate.
        // Fourteen quiet frames (140 ms) later the gate is still held, and two more frames close
        // it.
        Process(suppressor, 0.1f, 1, ref phase);
        Assert.True(suppressor.IsOpen);
        Process(suppressor, 0.01f, 14, ref phase);
        Assert.True(suppressor.IsOpen);
        Process(suppressor, 0.01f, 2, ref phase);
        Assert.False(suppressor.IsOpen);

        // A quieter frame lowers the floor at once; louder ones raise it by 4 dB a second.
        Process(suppressor, 0.001f, 3, ref phase);
        var lowered = suppressor.NoiseFloorDb;
        // 0.001 is 20 dB below 0.01, so the floor drops by about that much.
        Assert.InRange(lowered, floor - 21f, floor - 19f);
        Process(suppressor, 0.01f, 10, ref phase);
        // Ten 10 ms frames are 0.1 s, hence lowered plus 0.4.
        Assert.Equal(lowered + 0.4f, suppressor.NoiseFloorDb, 2);
    }

    [Fact]
    public void With_suppression_off_a_closed_gate_passes_the_signal()
    {
        var phase = 0;
        var on = new NoiseSuppressor();
        on.Reset(8000);
        var off = new NoiseSuppressor { SuppressionEnabled = false };
        off.Reset(8000);
        Process(on, 0.01f, 20, ref phase);
        // Resetting phase gives both suppressors the same 20 quiet frames, so their floors settle
        // alike.
        phase = 0;
        Process(off, 0.01f, 20, ref phase);

        var samples = Tone(0.01f, 1, ref phase);
        // The clone gives both the same frame. With both gates closed, only the suppressing one
        // silences it.
        var quiet = (float[])samples.Clone();
        on.Process(quiet);
        off.Process(samples);

        Assert.False(on.IsOpen || off.IsOpen);
        Assert.True(quiet.Max() < 0.0001f);
        Assert.True(samples.Max() > 0.008f);
    }
}
