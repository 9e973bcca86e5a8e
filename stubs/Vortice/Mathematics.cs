// Stand-in for Vortice.Mathematics (the value types the Vortice renderer takes: Color4, Rect, Size,
// SizeI), whose package restores for net8+ only. Same shape as the real types; plain values.
using System.Numerics;

namespace Vortice.Mathematics
{
    public struct Color4
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color4(float r, float g, float b, float a)
        {
            R = r; G = g; B = b; A = a;
        }

        public Color4(Vector4 value) : this(value.X, value.Y, value.Z, value.W)
        {
        }
    }

    public struct Rect
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public Rect(float x, float y, float width, float height)
        {
            X = x; Y = y; Width = width; Height = height;
        }
    }

    public struct Size
    {
        public float Width;
        public float Height;

        public Size(float width, float height)
        {
            Width = width; Height = height;
        }
    }

    public struct SizeI
    {
        public int Width;
        public int Height;

        public SizeI(int width, int height)
        {
            Width = width; Height = height;
        }
    }
}
