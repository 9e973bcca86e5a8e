using Vortice.Mathematics;

namespace Overlay
{
    /// <summary>One line of the notification stack: its text, colour, start and lifetime in ms.</summary>
    public class DrawCommand
    {
        public string Text;
        public Color4 Color;
        public long StartTicks;
        public int Duration;
    }
}
