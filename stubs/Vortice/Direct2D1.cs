// Stand-in for Vortice.Direct2D1 (part of the Vortice renderer; not served for net48, and it needs
// Windows' d2d1.dll): the factory, render targets, brushes, bitmaps and geometries the frame loop
// uses. It draws nothing; every create call returns a usable object, and sizes follow what the
// object was made from (the swap chain's back buffer, the requested bitmap size, the decoded image).
using System;
using System.Numerics;
using SharpGen.Runtime;
using Vortice.DCommon;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.Mathematics;
using Vortice.WIC;
using PixelFormat = Vortice.DCommon.PixelFormat;

namespace Vortice.Direct2D1
{
    public enum AntialiasMode
    {
        PerPrimitive = 0,
        Aliased = 1
    }

    public enum BitmapInterpolationMode
    {
        NearestNeighbor = 0,
        Linear = 1
    }

    [Flags]
    public enum DrawTextOptions
    {
        None = 0,
        Clip = 2
    }

    [Flags]
    public enum CompatibleRenderTargetOptions
    {
        None = 0
    }

    public enum PrimitiveBlend
    {
        SourceOver = 0,
        Min = 2
    }

    public enum RenderTargetType
    {
        Default = 0,
        Hardware = 2
    }

    [Flags]
    public enum RenderTargetUsage
    {
        None = 0
    }

    public enum FigureBegin
    {
        Filled = 0
    }

    public enum FigureEnd
    {
        Closed = 1
    }

    public enum SweepDirection
    {
        CounterClockwise = 0,
        Clockwise = 1
    }

    public enum ArcSize
    {
        Small = 0,
        Large = 1
    }

    public struct ArcSegment
    {
        public Vector2 Point;
        public Size Size;
        public float RotationAngle;
        public SweepDirection SweepDirection;
        public ArcSize ArcSize;

        public ArcSegment(Vector2 point, Size size, float rotationAngle, SweepDirection sweepDirection, ArcSize arcSize)
        {
            Point = point; Size = size; RotationAngle = rotationAngle; SweepDirection = sweepDirection; ArcSize = arcSize;
        }
    }

    public struct BitmapProperties
    {
        public PixelFormat PixelFormat;
        public float DpiX;
        public float DpiY;

        public BitmapProperties(PixelFormat pixelFormat) : this(pixelFormat, 96f, 96f)
        {
        }

        public BitmapProperties(PixelFormat pixelFormat, float dpiX, float dpiY)
        {
            PixelFormat = pixelFormat; DpiX = dpiX; DpiY = dpiY;
        }
    }

    public struct RenderTargetProperties
    {
        public RenderTargetType Type;
        public PixelFormat PixelFormat;
        public float DpiX;
        public float DpiY;
        public RenderTargetUsage Usage;

        public RenderTargetProperties(PixelFormat pixelFormat)
        {
            Type = RenderTargetType.Default; PixelFormat = pixelFormat; DpiX = 0f; DpiY = 0f; Usage = RenderTargetUsage.None;
        }
    }

    public struct Ellipse
    {
        public Vector2 Point;
        public float RadiusX;
        public float RadiusY;

        public Ellipse(Vector2 center, float radiusX, float radiusY)
        {
            Point = center; RadiusX = radiusX; RadiusY = radiusY;
        }
    }

    public struct RoundedRectangle
    {
        public Rect Rect;
        public float RadiusX;
        public float RadiusY;
    }

    public static class D2D1
    {
        public static T D2D1CreateFactory<T>() where T : ID2D1Factory, new()
        {
            return new T();
        }
    }

    public class ID2D1Factory : StandInObject
    {
        public ID2D1RenderTarget CreateDxgiSurfaceRenderTarget(IDXGISurface dxgiSurface, RenderTargetProperties renderTargetProperties)
        {
            var target = new ID2D1DeviceContext();
            target.PixelSize = new SizeI((int)dxgiSurface.Description.Width, (int)dxgiSurface.Description.Height);
            // A DPI of 0 means the default, 96, as in D2D1_RENDER_TARGET_PROPERTIES.
            if (renderTargetProperties.DpiX > 0f && renderTargetProperties.DpiY > 0f)
            {
                target.SetDpi(renderTargetProperties.DpiX, renderTargetProperties.DpiY);
            }
            return target;
        }

        public ID2D1PathGeometry CreatePathGeometry()
        {
            return new ID2D1PathGeometry();
        }
    }

    public class ID2D1Resource : StandInObject
    {
    }

    public class ID2D1Image : ID2D1Resource
    {
    }

    public class ID2D1Bitmap : ID2D1Image
    {
        internal SizeI PixelSize;
        internal float DpiX = 96f;
        internal float DpiY = 96f;

        // Size in device-independent pixels, as D2D reports it.
        public Size Size => new Size(PixelSize.Width * 96f / DpiX, PixelSize.Height * 96f / DpiY);
    }

    public class ID2D1Brush : ID2D1Resource
    {
    }

    public class ID2D1SolidColorBrush : ID2D1Brush
    {
        public Color4 Color { get; set; }
    }

    public class ID2D1Geometry : ID2D1Resource
    {
    }

    public class ID2D1PathGeometry : ID2D1Geometry
    {
        public ID2D1GeometrySink Open()
        {
            return new ID2D1GeometrySink();
        }
    }

    public class ID2D1SimplifiedGeometrySink : StandInObject
    {
        public void BeginFigure(Vector2 startPoint, FigureBegin figureBegin)
        {
        }

        public void EndFigure(FigureEnd figureEnd)
        {
        }

        public Result Close()
        {
            return Result.Ok;
        }
    }

    public class ID2D1GeometrySink : ID2D1SimplifiedGeometrySink
    {
        public void AddLine(Vector2 point)
        {
        }

        public void AddArc(ArcSegment arc)
        {
        }
    }

    public class ID2D1RenderTarget : ID2D1Resource
    {
        private float dpiX = 96f;
        private float dpiY = 96f;

        internal SizeI PixelSize = new SizeI(1, 1);
        public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;
        public AntialiasMode AntialiasMode { get; set; }

        // Size in device-independent pixels: the pixel size at the target's DPI.
        public Size Size => new Size(PixelSize.Width * 96f / dpiX, PixelSize.Height * 96f / dpiY);

        public void SetDpi(float dpiX, float dpiY)
        {
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        public void BeginDraw()
        {
        }

        public Result EndDraw()
        {
            return Result.Ok;
        }

        public void Clear(Color4? clearColor)
        {
        }

        public ID2D1SolidColorBrush CreateSolidColorBrush(Color4 color)
        {
            return new ID2D1SolidColorBrush { Color = color };
        }

        public ID2D1Bitmap CreateBitmap(SizeI size, IntPtr srcData, uint pitch, BitmapProperties bitmapProperties)
        {
            return new ID2D1Bitmap { PixelSize = size, DpiX = bitmapProperties.DpiX, DpiY = bitmapProperties.DpiY };
        }

        public ID2D1Bitmap CreateBitmapFromWicBitmap(IWICBitmapSource wicBitmapSource)
        {
            return new ID2D1Bitmap { PixelSize = wicBitmapSource.Size };
        }

        public ID2D1BitmapRenderTarget CreateCompatibleRenderTarget(Size? desiredSize, SizeI? desiredPixelSize, PixelFormat? desiredFormat, CompatibleRenderTargetOptions options)
        {
            // As in D2D: the pixel size if given, else the DIP size at this target's DPI, else
            // this target's own size; the new target has this target's DPI.
            SizeI pixelSize = desiredPixelSize
                ?? (desiredSize.HasValue
                    ? new SizeI((int)Math.Ceiling(desiredSize.Value.Width * dpiX / 96f), (int)Math.Ceiling(desiredSize.Value.Height * dpiY / 96f))
                    : PixelSize);
            var target = new ID2D1BitmapRenderTarget { PixelSize = pixelSize };
            target.SetDpi(dpiX, dpiY);
            target.Bitmap = new ID2D1Bitmap { PixelSize = pixelSize, DpiX = dpiX, DpiY = dpiY };
            return target;
        }

        public void DrawBitmap(ID2D1Bitmap bitmap, Rect? destinationRectangle, float opacity, BitmapInterpolationMode interpolationMode, Rect? sourceRectangle)
        {
        }

        public void DrawText(string text, IDWriteTextFormat textFormat, Rect layoutRect, ID2D1Brush defaultFillBrush, DrawTextOptions options = DrawTextOptions.None, MeasuringMode measuringMode = MeasuringMode.Natural)
        {
        }

        public void DrawTextLayout(Vector2 origin, IDWriteTextLayout textLayout, ID2D1Brush defaultFillBrush, DrawTextOptions options = DrawTextOptions.None)
        {
        }

        public void DrawLine(Vector2 point0, Vector2 point1, ID2D1Brush brush, float strokeWidth = 1f)
        {
        }

        public void DrawRectangle(Rect rect, ID2D1Brush brush, float strokeWidth = 1f)
        {
        }

        public void DrawRectangle(ref Rect rect, ID2D1Brush brush, float strokeWidth = 1f)
        {
        }

        public void FillRectangle(Rect rect, ID2D1Brush brush)
        {
        }

        public void FillRectangle(ref Rect rect, ID2D1Brush brush)
        {
        }

        public void DrawEllipse(Ellipse ellipse, ID2D1Brush brush, float strokeWidth = 1f)
        {
        }

        public void FillEllipse(Ellipse ellipse, ID2D1Brush brush)
        {
        }

        public void FillRoundedRectangle(RoundedRectangle roundedRect, ID2D1Brush brush)
        {
        }

        public void FillGeometry(ID2D1Geometry geometry, ID2D1Brush brush)
        {
        }
    }

    public class ID2D1BitmapRenderTarget : ID2D1RenderTarget
    {
        public ID2D1Bitmap Bitmap { get; internal set; }
    }

    public class ID2D1DeviceContext : ID2D1RenderTarget
    {
        public PrimitiveBlend PrimitiveBlend { get; set; }
    }
}
