// Stand-in for Vortice.DXGI (part of the Vortice renderer; the package restores for net8+ only and
// needs Windows' dxgi.dll): the adapter, factories, swap chains and surfaces the render loop creates.
// A swap chain keeps the size and format it was created with and hands them to its back buffer (a
// DXGI surface takes the size, a Direct3D 11 texture both); Present succeeds.
using System;
using SharpGen.Runtime;

namespace Vortice.DXGI
{
    public enum Format
    {
        Unknown = 0,
        R8G8B8A8_UNorm = 28,
        B8G8R8A8_UNorm = 87
    }

    public enum AlphaMode
    {
        Unspecified = 0
    }

    [Flags]
    public enum Usage
    {
        RenderTargetOutput = 0x20
    }

    public enum Scaling
    {
        Stretch = 0
    }

    public enum SwapEffect
    {
        Discard = 0,
        FlipDiscard = 4
    }

    [Flags]
    public enum SwapChainFlags
    {
        None = 0
    }

    [Flags]
    public enum PresentFlags
    {
        None = 0
    }

    [Flags]
    public enum WindowAssociationFlags
    {
        IgnoreAltEnter = 2
    }

    public struct SampleDescription
    {
        public uint Count;
        public uint Quality;

        public SampleDescription(uint count, uint quality)
        {
            Count = count; Quality = quality;
        }
    }

    public struct Rational
    {
        public uint Numerator;
        public uint Denominator;

        public Rational(uint numerator, uint denominator)
        {
            Numerator = numerator; Denominator = denominator;
        }
    }

    public struct ModeDescription
    {
        public uint Width;
        public uint Height;
        public Rational RefreshRate;
        public Format Format;

        public ModeDescription(uint width, uint height, Rational refreshRate, Format format)
        {
            Width = width; Height = height; RefreshRate = refreshRate; Format = format;
        }
    }

    public struct SwapChainDescription
    {
        public ModeDescription BufferDescription;
        public SampleDescription SampleDescription;
        public Usage BufferUsage;
        public uint BufferCount;
        public IntPtr OutputWindow;
        public bool Windowed;
        public SwapEffect SwapEffect;
        public SwapChainFlags Flags;
    }

    public struct SwapChainDescription1
    {
        public uint Width;
        public uint Height;
        public Format Format;
        public bool Stereo;
        public SampleDescription SampleDescription;
        public Usage BufferUsage;
        public uint BufferCount;
        public Scaling Scaling;
        public SwapEffect SwapEffect;
        public AlphaMode AlphaMode;
        public SwapChainFlags Flags;
    }

    public struct SurfaceDescription
    {
        public uint Width;
        public uint Height;
    }

    public class IDXGIObject : StandInObject
    {
        public T GetParent<T>() where T : StandInObject, new()
        {
            return new T();
        }
    }

    public class IDXGIDevice : IDXGIObject
    {
        public IDXGIAdapter GetAdapter()
        {
            return new IDXGIAdapter();
        }
    }

    public class IDXGIDevice1 : IDXGIDevice
    {
        public uint MaximumFrameLatency { get; set; } = 3;
    }

    public class IDXGIAdapter : IDXGIObject
    {
    }

    public class IDXGIFactory : IDXGIObject
    {
        public IDXGISwapChain CreateSwapChain(StandInObject device, SwapChainDescription description)
        {
            return new IDXGISwapChain { Width = description.BufferDescription.Width, Height = description.BufferDescription.Height, Format = description.BufferDescription.Format };
        }

        public Result MakeWindowAssociation(IntPtr windowHandle, WindowAssociationFlags flags)
        {
            return Result.Ok;
        }
    }

    public class IDXGIFactory1 : IDXGIFactory
    {
    }

    public class IDXGIFactory2 : IDXGIFactory1
    {
        public IDXGISwapChain1 CreateSwapChainForHwnd(StandInObject device, IntPtr hwnd, SwapChainDescription1 description)
        {
            return new IDXGISwapChain1 { Width = description.Width, Height = description.Height, Format = description.Format };
        }
    }

    public class IDXGISwapChain : IDXGIObject
    {
        internal uint Width;
        internal uint Height;
        internal Format Format;

        public T GetBuffer<T>(uint index) where T : StandInObject, new()
        {
            T buffer = new T();
            if (buffer is IDXGISurface surface)
            {
                surface.Description = new SurfaceDescription { Width = Width, Height = Height };
            }
            else if (buffer is Direct3D11.ID3D11Texture2D texture)
            {
                texture.Description = new Direct3D11.Texture2DDescription { Width = Width, Height = Height, MipLevels = 1, ArraySize = 1, Format = Format, SampleDescription = new SampleDescription(1, 0), BindFlags = Direct3D11.BindFlags.RenderTarget };
            }
            return buffer;
        }

        public Result Present(uint syncInterval, PresentFlags flags)
        {
            return Result.Ok;
        }
    }

    public class IDXGISwapChain1 : IDXGISwapChain
    {
    }

    public class IDXGISurface : IDXGIObject
    {
        public SurfaceDescription Description { get; internal set; }
    }
}
