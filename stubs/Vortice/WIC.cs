// Stand-in for Vortice.WIC (part of the Vortice renderer; not served for net48, and it needs Windows'
// windowscodecs.dll): the image decoders the overlay loads its PNG pictures with. A decoder reads the
// image with System.Drawing only to learn its size, so the Direct2D bitmap made from it has the
// picture's real size; a file or stream that is no image fails as WIC fails.
using System;
using System.IO;
using SharpGen.Runtime;
using Vortice.Mathematics;

namespace Vortice.WIC
{
    public enum DecodeOptions
    {
        CacheOnDemand = 0,
        CacheOnLoad = 1
    }

    public enum BitmapDitherType
    {
        None = 0
    }

    public enum BitmapPaletteType
    {
        Custom = 0
    }

    public static class PixelFormat
    {
        public static readonly Guid Format32bppBGRA = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc90f");
        public static readonly Guid Format32bppPBGRA = new Guid("6fddc324-4e03-4bfe-b185-3d77768dc910");
    }

    public class IWICImagingFactory : StandInObject
    {
        public IWICBitmapDecoder CreateDecoderFromFileName(string fileName, FileAccess desiredAccess = FileAccess.Read, DecodeOptions metadataOptions = DecodeOptions.CacheOnDemand)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return IWICBitmapDecoder.Decode(stream);
            }
        }

        public IWICBitmapDecoder CreateDecoderFromStream(IWICStream stream, Guid guidVendor, DecodeOptions metadataOptions = DecodeOptions.CacheOnDemand)
        {
            using (var data = new MemoryStream(stream.Data ?? new byte[0], false))
            {
                return IWICBitmapDecoder.Decode(data);
            }
        }

        public IWICStream CreateStream()
        {
            return new IWICStream();
        }

        public IWICFormatConverter CreateFormatConverter()
        {
            return new IWICFormatConverter();
        }
    }

    public class IWICStream : StandInObject
    {
        internal byte[] Data;

        public void Initialize(byte[] buffer)
        {
            Data = buffer;
        }
    }

    public class IWICBitmapSource : StandInObject
    {
        public SizeI Size { get; internal set; }
        public Guid PixelFormat { get; internal set; } = WIC.PixelFormat.Format32bppBGRA;
    }

    public class IWICBitmapDecoder : StandInObject
    {
        private SizeI size;

        internal static IWICBitmapDecoder Decode(Stream stream)
        {
            try
            {
                using (var image = System.Drawing.Image.FromStream(stream, false, false))
                {
                    return new IWICBitmapDecoder { size = new SizeI(image.Width, image.Height) };
                }
            }
            catch (ArgumentException ex)
            {
                // WINCODEC_ERR_COMPONENTNOTFOUND: no decoder knows the data.
                throw new SharpGenException(new Result(0x88982F50u), ex.Message, ex);
            }
        }

        public IWICBitmapFrameDecode GetFrame(uint index)
        {
            return new IWICBitmapFrameDecode { Size = size };
        }
    }

    public class IWICBitmapFrameDecode : IWICBitmapSource
    {
    }

    public class IWICFormatConverter : IWICBitmapSource
    {
        public bool CanConvert(Guid sourcePixelFormat, Guid destinationPixelFormat)
        {
            return true;
        }

        public void Initialize(IWICBitmapSource source, Guid destinationFormat, BitmapDitherType dither = BitmapDitherType.None, IWICPalette palette = null, double alphaThresholdPercent = 0.0, BitmapPaletteType paletteTranslate = BitmapPaletteType.Custom)
        {
            Size = source.Size;
            PixelFormat = destinationFormat;
        }
    }

    public class IWICPalette : StandInObject
    {
    }
}
