using System.Diagnostics;

namespace Overlay
{
    /// <summary>
    /// Times the render loop: MarkFrame is called once per frame, and Snapshot gives the average
    /// and the longest time between frames in milliseconds since the previous snapshot, then
    /// starts over. Only the render thread calls it.
    /// </summary>
    public static class FrameStats
    {
        private static readonly Stopwatch Clock = new Stopwatch();
        private static double lastMark = -1.0;
        private static double totalMs;
        private static double maxMs;
        private static int count;

        public static void BeginSession()
        {
            Clock.Restart();
            lastMark = -1.0;
            totalMs = 0.0;
            maxMs = 0.0;
            count = 0;
        }

        public static void MarkFrame()
        {
            double now = Clock.Elapsed.TotalMilliseconds;
            if (lastMark >= 0.0)
            {
                double frameMs = now - lastMark;
                totalMs += frameMs;
                count++;
                if (frameMs > maxMs)
                {
                    maxMs = frameMs;
                }
            }
            lastMark = now;
        }

        public static (double, double) Snapshot()
        {
            (double, double) result = (count > 0 ? totalMs / count : 0.0, maxMs);
            totalMs = 0.0;
            maxMs = 0.0;
            count = 0;
            return result;
        }
    }
}
