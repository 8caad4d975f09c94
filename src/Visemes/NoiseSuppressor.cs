/*
 * Cleans one frame of microphone samples in place. Each frame is high-passed and amplified, its
 * RMS level is measured in dB, a slowly rising noise floor is tracked, and the samples are gated
 * with smooth attack and release. Reset must run first, with the stream's sample rate, because the
 * filter and smoothing coefficients and the frame duration depend on it. The filter and gate state
 * carry over between calls, so consecutive frames must come from one stream.
 */
namespace EyeTracking.Visemes
{
    internal class NoiseSuppressor
    {
        private const float HighPassHz = 100f;
        private const float SilenceDb = -90f;
        private const float DigitalSilenceDb = -80f;
        private const float FloorRiseDbPerSecond = 4f;
        private const float AttackSeconds = 0.005f;
        private const float ReleaseSeconds = 0.12f;
        private const float HoldSeconds = 0.15f;

        internal float GainDb { get; set; }
        internal float ThresholdDb { get; set; } = 10f;
        internal bool SuppressionEnabled { get; set; } = true;
        internal float LevelDb { get; private set; } = SilenceDb;
        internal float NoiseFloorDb { get; private set; } = SilenceDb;
        internal bool IsOpen { get; private set; }

        private int sampleRate;
        private float attack;
        private float release;
        private float b0, b1, b2, a1, a2;
        private float x1, x2, y1, y2;
        private float gateGain;
        private float holdRemaining;
        private bool hasFloor;

        internal void Reset(int sampleRate)
        {
            this.sampleRate = sampleRate;
            // Per-sample smoothing factors. At 48000 Hz, attack is exp(-1/240) ≈ 0.9958 and
            // release is exp(-1/5760) ≈ 0.99983.
            attack = Coefficient(AttackSeconds, sampleRate);
            release = Coefficient(ReleaseSeconds, sampleRate);
            SetHighPass(HighPassHz, sampleRate);
            x1 = x2 = y1 = y2 = gateGain = holdRemaining = 0f;
            hasFloor = false;
            LevelDb = NoiseFloorDb = SilenceDb;
            IsOpen = false;
        }

        internal void Process(float[] samples)
        {
            // dB to linear amplitude: 6 dB is about ×2.
            float gain = MathF.Pow(10f, GainDb / 20f);
            float squares = 0f;
            for (int i = 0; i < samples.Length; i++)
            {
                float sample = HighPass(samples[i]) * gain;
                samples[i] = sample;
                squares += sample * sample;
            }

            LevelDb = ToDb(MathF.Sqrt(squares / samples.Length));
            float frameSeconds = samples.Length / (float)sampleRate;
            UpdateNoiseFloor(frameSeconds);
            UpdateGate(frameSeconds);

            // With suppression off, the target stays 1 and the gate only fades back up from any
            // earlier attenuation.
            float target = SuppressionEnabled && !IsOpen ? 0f : 1f;
            for (int i = 0; i < samples.Length; i++)
            {
                // Uses attack when opening and the slower release when closing.
                float coefficient = target > gateGain ? attack : release;
                gateGain = target + (gateGain - target) * coefficient;
                samples[i] = Math.Clamp(samples[i] * gateGain, -1f, 1f);
            }
        }

        private void UpdateNoiseFloor(float frameSeconds)
        {
            // Frames quieter than -80 dB are treated as digital silence, so they never pull the
            // floor down.
            if (LevelDb < DigitalSilenceDb) return;
            if (!hasFloor || LevelDb < NoiseFloorDb)
            {
                NoiseFloorDb = LevelDb;
                hasFloor = true;
                return;
            }
            // The floor drops to any quieter level at once but rises at most 4 dB per second. A 10
            // ms frame raises it by 0.04 dB, never above the current level.
            NoiseFloorDb = MathF.Min(NoiseFloorDb + FloorRiseDbPerSecond * frameSeconds, LevelDb);
        }

        private void UpdateGate(float frameSeconds)
        {
            // With the default 10 dB threshold and a -60 dB floor, any frame above -50 dB opens
            // the gate.
            if (LevelDb > NoiseFloorDb + ThresholdDb)
            {
                IsOpen = true;
                holdRemaining = HoldSeconds;
                return;
            }

            // The gate stays open for 0.15 s after the last loud frame.
            holdRemaining -= frameSeconds;
            if (holdRemaining <= 0f) IsOpen = false;
        }

        private void SetHighPass(float frequency, int sampleRate)
        {
            float omega = 2f * MathF.PI * frequency / sampleRate;
            // This is the biquad alpha for Q = √0.5, a Butterworth response; all coefficients are
            // normalized by a0 = 1 + alpha.
            float alpha = MathF.Sin(omega) / (2f * MathF.Sqrt(0.5f));
            float cosine = MathF.Cos(omega);
            float scale = 1f + alpha;
            b0 = (1f + cosine) / 2f / scale;
            b1 = -(1f + cosine) / scale;
            b2 = b0;
            a1 = -2f * cosine / scale;
            a2 = (1f - alpha) / scale;
        }

        private float HighPass(float x)
        {
            // Direct-form-I biquad; the two previous inputs and outputs persist across frames.
            float y = b0 * x + b1 * x1 + b2 * x2 - a1 * y1 - a2 * y2;
            x2 = x1;
            x1 = x;
            y2 = y1;
            y1 = y;
            return y;
        }

        private static float Coefficient(float seconds, int sampleRate) => MathF.Exp(-1f / (seconds * sampleRate));
        /// <summary>
        /// Floors the result at -90 dB, so zero or tiny amplitudes never yield -∞. An amplitude of
        /// 0.1 gives -20 dB.
        /// </summary>
        private static float ToDb(float amplitude) => amplitude <= 0f ? SilenceDb : MathF.Max(20f * MathF.Log10(amplitude), SilenceDb);
    }
}
