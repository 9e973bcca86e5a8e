using System;

namespace Overlay
{
    /// <summary>The easing delegate of the counter tweens, created once and kept here.</summary>
    public static class Curves
    {
        public static Func<double, double> Easing;
    }
}
