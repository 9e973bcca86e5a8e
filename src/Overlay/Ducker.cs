using System;

namespace Overlay
{
    /// <summary>
    /// Simple ducking: attenuates microphone input while loud playback was recently observed
    /// </summary>
    public class Ducker
    {
        private DateTime _lastPlaybackTime = DateTime.MinValue;
        private float _lastPlaybackLevel = 0f;
        private readonly object _lock = new object();

        // Suppression parameters
        private const int PLAYBACK_HANG_TIME_MS = 150; // How long to suppress after playback
        private const float HIGH_ENERGY_THRESHOLD = 500f; // Average level considered high
        private const float SUPPRESSION_ATTENUATION = 0.15f; // Keep 15% of the amplitude

        /// <summary>
        /// Mark when playback occurred with its average level
        /// </summary>
        public void Observe(short[] pcm, int count)
        {
            if (count == 0) return;

            // Calculate playback average absolute level
            long sum = 0;
            for (int i = 0; i < count; i++)
            {
                // Widened to int first, since Math.Abs(short.MinValue) would throw OverflowException
                // for a sample of -32768.
                sum += Math.Abs((int)pcm[i]);
            }
            // This is the mean absolute level, not RMS: samples {1000, -3000} give 2000.
            float rms = (float)sum / count;

            lock (_lock)
            {
                // Exponential smoothing means one loud frame alone may not cross the threshold:
                // starting from 0, a frame at 2000 gives 600.
                _lastPlaybackLevel = _lastPlaybackLevel * 0.7f + rms * 0.3f; // Smooth
                if (_lastPlaybackLevel > HIGH_ENERGY_THRESHOLD)
                {
                    // The timestamp only moves forward while the smoothed level stays high, so the
                    // hang time counts from the last loud frame.
                    _lastPlaybackTime = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Check if we should suppress (recent high-energy playback)
        /// </summary>
        public bool IsRecentlyLoud()
        {
            lock (_lock)
            {
                // With MinValue as the start, the elapsed time is huge, so nothing is suppressed
                // until playback has been observed.
                var elapsed = DateTime.UtcNow - _lastPlaybackTime;
                return elapsed.TotalMilliseconds < PLAYBACK_HANG_TIME_MS;
            }
        }

        /// <summary>
        /// Apply suppression to microphone input if playback is recent
        /// </summary>
        public void Attenuate(short[] pcm, int count)
        {
            // The check takes the lock, but the loop does not, so the suppression decision is a
            // snapshot taken per frame.
            if (!IsRecentlyLoud()) return;

            // Apply attenuation (multiply by 0.15)
            for (int i = 0; i < count; i++)
            {
                // Truncation toward zero: 1000 becomes 150 and -7 becomes -1.
                pcm[i] = (short)(pcm[i] * SUPPRESSION_ATTENUATION);
            }
        }

        /// <summary>
        /// Reset state
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _lastPlaybackTime = DateTime.MinValue;
                _lastPlaybackLevel = 0f;
            }
        }
    }
}
