/*
 * Records from a microphone into a looping one-second Unity clip and hands out fixed-size frames
 * from it. The clip is read like a ring buffer: a read position trails the recording position.
 * Start must come before TryRead.
 */
using UnityEngine;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace EyeTracking.Visemes
{
    internal class MicrophoneInput
    {
        private const int ClipLengthSeconds = 1;
        private const int PreferredSampleRate = 48000;

        internal static string[] Devices => Microphone.devices.ToArray();
        internal int SampleRate { get; private set; }
        internal bool IsRecording => clip != null;

        private string device;
        private AudioClip clip;
        private int readPosition;
        private Il2CppStructArray<float> buffer;

        internal bool Start(string device, int frameSize)
        {
            Stop();

            // A name not in the device list falls back to null, which is Unity's default
            // microphone.
            this.device = Devices.Contains(device) ? device : null;
            Microphone.GetDeviceCaps(this.device, out int minSampleRate, out int maxSampleRate);
            // Caps of 0 and 0 mean any rate is accepted, so 48000 is used; otherwise 48000 is
            // clamped into the device's range.
            SampleRate = maxSampleRate == 0 ? PreferredSampleRate : Math.Clamp(PreferredSampleRate, minSampleRate, maxSampleRate);

            clip = Microphone.Start(this.device, true, ClipLengthSeconds, SampleRate);
            if (clip == null) return false;

            buffer = new Il2CppStructArray<float>(frameSize);
            readPosition = 0;
            return true;
        }

        internal void Stop()
        {
            if (clip == null) return;
            Microphone.End(device);
            clip = null;
        }

        internal bool TryRead(float[] frame)
        {
            if (clip == null) return false;

            // Distance from the read position to the record position around the ring. Example:
            // 48000 samples, record position 100, read position 47900 gives 200 samples.
            int available = (Microphone.GetPosition(device) - readPosition + clip.samples) % clip.samples;
            if (available < frame.Length) return false;

            clip.GetData(buffer, readPosition);
            // Frames must be no longer than the frameSize passed to Start, since the copy indexes
            // buffer by frame position.
            for (int i = 0; i < frame.Length; i++) frame[i] = buffer[i];
            readPosition = (readPosition + frame.Length) % clip.samples;
            return true;
        }
    }
}
