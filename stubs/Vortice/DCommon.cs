// Stand-in for Vortice.DCommon (part of the Vortice renderer, net8+ only): the pixel format that
// Direct2D bitmaps and render targets are described with, and the text measuring mode.
using Vortice.DXGI;

namespace Vortice.DCommon
{
    public enum AlphaMode
    {
        Unknown = 0,
        Premultiplied = 1,
        Straight = 2,
        Ignore = 3
    }

    public enum MeasuringMode
    {
        Natural = 0,
        GdiClassic = 1,
        GdiNatural = 2
    }

    public struct PixelFormat
    {
        public Format Format;
        public AlphaMode AlphaMode;

        public PixelFormat(Format format, AlphaMode alphaMode)
        {
            Format = format; AlphaMode = alphaMode;
        }
    }
}
