/*
 * Cleans one frame of 16-bit PCM in place through a fixed chain: DC blocking, an RMS level
 * averaged over recent frames, energy-based speech detection against a tracked noise floor, and a
 * per-position noise profile learned from early non-speech frames. Quiet frames are faded by a
 * silence gate and processing stops there. Other frames get noise subtraction once the profile is
 * complete, then a slowly adapted gain and soft clipping. Filter memory, level history, noise
 * floor, profile and gain all carry over between calls, so frames of one stream must be passed in
 * order.
 */
using System;
using System.Collections.Generic;

namespace Overlay;

/// <summary>
/// Lightweight noise suppression for 16-bit PCM voice frames:
/// DC removal, noise profiling, silence gating, automatic gain and soft clipping.
/// </summary>
public class NoiseSuppressor
{
    private readonly int _sampleRate;
    private readonly int _frameSize;

    // Automatic gain parameters
    private const float TARGET_LEVEL = 0.15f;
    private const float MAX_GAIN = 8f;
    private const float MIN_GAIN = 0.1f;
    private const float GAIN_SMOOTHING = 0.95f;  // Slow gain changes

    // Silence gate
    private const float SILENCE_GATE_THRESHOLD = 0.005f;

    // Level history for averaging
    private const int LEVEL_HISTORY_SIZE = 20;
    private readonly Queue<float> _levelHistory = new Queue<float>();
    private float _levelSum;

    // Noise profile learned from non-speech frames
    private const int NOISE_PROFILE_FRAMES = 10;
    private readonly float[] _noiseProfile;
    private int _noiseProfileFrames;
    private readonly float[] _window;

    // Speech detection
    private const float SPEECH_THRESHOLD_DB = 3f;
    private float _noiseFloorPower;

    // DC blocker state
    private const float DC_BLOCKER_COEFFICIENT = 0.95f;
    private float _dcBlockerX;
    private float _dcBlockerY;

    private float _gain = 1f;

    public NoiseSuppressor(int sampleRate, int frameSize)
    {
        _sampleRate = sampleRate;
        _frameSize = frameSize;
        _noiseProfile = new float[frameSize];
        _window = CreateHannWindow(frameSize);
    }

    /// <summary>
    /// Process a frame of audio in place
    /// </summary>
    public void Process(short[] samples)
    {
        if (samples == null || samples.Length == 0)
            return;

        // Runs first so a constant offset cannot inflate the RMS level used for speech detection
        // and gating.
        RemoveDcOffset(samples);

        float level = CalculateRms(samples);
        _levelHistory.Enqueue(level);
        _levelSum += level;
        // The queue grows by one per call, so a single dequeue keeps it at 20 entries; earlier
        // frames are averaged over fewer entries.
        if (_levelHistory.Count > LEVEL_HISTORY_SIZE)
        {
            _levelSum -= _levelHistory.Dequeue();
        }
        float averageLevel = _levelSum / _levelHistory.Count;

        // Speech is judged on the averaged level, not this frame's level.
        bool isSpeech = DetectSpeech(samples, averageLevel);

        // Learn the noise profile from the first non-speech frames
        if (!isSpeech && _noiseProfileFrames < NOISE_PROFILE_FRAMES)
        {
            // After ten such frames the profile is frozen.
            UpdateNoiseProfile(samples);
        }

        // Near-silence: fade out and stop
        if (averageLevel < SILENCE_GATE_THRESHOLD)
        {
            // Gated frames skip noise subtraction, gain adaptation and clipping.
            ApplySilenceGate(samples, averageLevel);
            return;
        }

        if (_noiseProfileFrames >= NOISE_PROFILE_FRAMES)
        {
            SubtractNoise(samples);
        }

        // Adapt gain towards the target level during speech
        if (isSpeech && level > 0.001f)
        {
            // Example: level 0.05 gives a target of 3; from a gain of 1 the smoothing moves it to
            // 1.1 after one speech frame.
            float targetGain = TARGET_LEVEL / level;
            targetGain = Math.Clamp(targetGain, MIN_GAIN, MAX_GAIN);
            _gain = _gain * GAIN_SMOOTHING + targetGain * (1f - GAIN_SMOOTHING);
        }

        ApplyGain(samples, _gain);
        SoftClip(samples);
    }

    private void RemoveDcOffset(short[] samples)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            float x = samples[i] / 32768f;
            // One-pole high-pass, y = 0.95 × (previous y + x − previous x); the state fields let
            // each frame continue from the last sample of the previous one.
            float y = DC_BLOCKER_COEFFICIENT * (_dcBlockerY + x - _dcBlockerX);
            _dcBlockerX = x;
            _dcBlockerY = y;
            samples[i] = (short)Math.Clamp(y * 32768f, -32768f, 32767f);
        }
    }

    private float CalculateRms(short[] samples)
    {
        if (samples.Length == 0)
            return 0f;

        double sum = 0d;
        for (int i = 0; i < samples.Length; i++)
        {
            float s = samples[i] / 32768f;
            sum += s * s;
        }
        return (float)Math.Sqrt(sum / samples.Length);
    }

    private bool DetectSpeech(short[] samples, float level)
    {
        float power = level * level;
        if (_noiseFloorPower == 0f)
        {
            // The first frame seeds the floor and counts as non-speech.
            _noiseFloorPower = power;
            return false;
        }

        // Power ratio in decibels; the 1e-10 terms keep the logarithm's argument above zero. A
        // ratio of exactly 3 dB neither updates the floor nor counts as speech.
        float ratioDb = 10f * (float)Math.Log10((power + 1e-10f) / (_noiseFloorPower + 1e-10f));

        // Track the noise floor only while no speech is present
        if (ratioDb < SPEECH_THRESHOLD_DB)
        {
            _noiseFloorPower = 0.95f * _noiseFloorPower + 0.05f * power;
        }

        return ratioDb > SPEECH_THRESHOLD_DB;
    }

    private void UpdateNoiseProfile(short[] samples)
    {
        for (int i = 0; i < Math.Min(samples.Length, _noiseProfile.Length); i++)
        {
            float magnitude = Math.Abs(samples[i] / 32768f);
            // Running mean per sample index: with two frames averaged at 0.01 and a new magnitude
            // of 0.04, the result is (0.02 + 0.04) / 3 = 0.02.
            _noiseProfile[i] = (_noiseProfile[i] * _noiseProfileFrames + magnitude) / (_noiseProfileFrames + 1);
        }
        _noiseProfileFrames++;
    }

    private void SubtractNoise(short[] samples)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            float sample = samples[i] / 32768f;
            // Positions past the profile's end reuse its last entry.
            float noise = _noiseProfile[Math.Min(i, _noiseProfile.Length - 1)];
            float magnitude = Math.Abs(sample);

            if (magnitude > noise * 2f)
            {
                // Well above noise: keep as is
                samples[i] = (short)(sample * 32768f);
            }
            else
            {
                // Samples under 1.5 times the noise become zero. Example: noise 0.01, magnitude
                // 0.018 gives (0.018 − 0.015) / 0.018 ≈ 0.17.
                float factor = Math.Max(0f, (magnitude - noise * 1.5f) / magnitude);
                samples[i] = (short)(sample * factor * 32768f);
            }
        }
    }

    private void ApplySilenceGate(short[] samples, float level)
    {
        // The factor is squared so the fade steepens as the level drops: an average of 0.0025
        // gives 0.5, squared to 0.25.
        float factor = Math.Clamp(level / SILENCE_GATE_THRESHOLD, 0f, 1f);
        factor *= factor;
        for (int i = 0; i < samples.Length; i++)
        {
            samples[i] = (short)(samples[i] * factor);
        }
    }

    private void ApplyGain(short[] samples, float gain)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            // Clamping before the cast keeps loud samples from wrapping around to the opposite
            // sign.
            samples[i] = (short)Math.Clamp(samples[i] * gain, -32768f, 32767f);
        }
    }

    private void SoftClip(short[] samples)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            float sample = samples[i] / 32767f;
            float magnitude = Math.Abs(sample);
            if (magnitude > 0.8f)
            {
                float excess = magnitude - 0.8f;
                float compressed = 0.8f + excess * 0.5f;
                // Magnitude above 0.8 keeps half its excess and is capped at 0.95, so full scale
                // 1.0 becomes 0.9.
                sample = Math.Sign(sample) * Math.Min(compressed, 0.95f);
            }
            samples[i] = (short)(sample * 32767f);
        }
    }

    private float[] CreateHannWindow(int size)
    {
        float[] window = new float[size];
        for (int i = 0; i < size; i++)
        {
            // For sizes above one, the values run from 0 at both ends to 1 at the centre.
            window[i] = 0.5f * (1f - (float)Math.Cos(2 * Math.PI * i / (size - 1)));
        }
        return window;
    }
}
