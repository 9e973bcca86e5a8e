// Stand-in for Vortice.DCommon (part of the Vortice renderer, net8+ only): the pixel format that
// Direct2D bitmaps and render targets are described with, and the text measuring mode.
using Vortice.DXGI;

namespace Vortice.DCommon
{
    public enum AlphaMode
    {
        Premultiplied = 1
    }

    public enum MeasuringMode
    {
        Natural = 0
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
