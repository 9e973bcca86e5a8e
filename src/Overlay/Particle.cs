namespace Overlay
{
    /// <summary>
    /// One weather particle. The scene builders write the fields, the drawing reads them by name:
    /// X/Y position, VelocityX/VelocityY velocity, Alpha alpha, Size size, Angle angle, Phase phase,
    /// Width/Height width and height.
    /// </summary>
    public struct Particle
    {
        public float X;
        public float Y;
        public float VelocityX;
        public float VelocityY;
        public float Alpha;
        public float Size;
        public float Angle;
        public float Phase;
        public float Width;
        public float Height;
    }
}
