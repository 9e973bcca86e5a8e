namespace Overlay
{
    /// <summary>
    /// One weather particle. The scene builders write the fields, the drawing reads them by name:
    /// cjl/cjm position, cjn/cjo velocity, cjp alpha, cjq size, cjr angle, cjs phase, cjt/cju
    /// width and height.
    /// </summary>
    public struct Particle
    {
        public float cjl;
        public float cjm;
        public float cjn;
        public float cjo;
        public float cjp;
        public float cjq;
        public float cjr;
        public float cjs;
        public float cjt;
        public float cju;

        public float X => cjl;
        public float Y => cjm;
        public float VelocityX => cjn;
        public float VelocityY => cjo;
        public float Alpha => cjp;
        public float Size => cjq;
        public float Angle => cjr;
        public float Phase => cjs;
        public float Width => cjt;
        public float Height => cju;
    }
}
