// Stand-in for Vortice.Direct3D11 and the Vortice.Direct3D enums it takes (part of the Vortice
// renderer; the packages restore for net8+ only and need Windows' d3d11.dll): the device the swap
// chain and the Direct2D render target are made on, and the textures a frame is read back through.
// Creating the device always succeeds; a texture holds zeroed pixel memory of its size (nothing is
// drawn, so a copy of the back buffer is black), and Map hands out that memory.
using System;
using System.Runtime.InteropServices;
using SharpGen.Runtime;
using Vortice.Direct3D;
using Vortice.DXGI;

namespace Vortice.Direct3D
{
    public enum DriverType
    {
        Hardware = 1
    }

    public enum FeatureLevel
    {
        Level_10_0 = 0xa000,
        Level_10_1 = 0xa100,
        Level_11_0 = 0xb000
    }
}

namespace Vortice.Direct3D11
{
    [Flags]
    public enum DeviceCreationFlags
    {
        BgraSupport = 0x20
    }

    public static class D3D11
    {
        public static Result D3D11CreateDevice(IDXGIAdapter adapter, DriverType driverType, DeviceCreationFlags flags, FeatureLevel[] featureLevels, out ID3D11Device device)
        {
            device = new ID3D11Device();
            return Result.Ok;
        }
    }

    public enum ResourceUsage
    {
        Staging = 3
    }

    [Flags]
    public enum BindFlags
    {
        None = 0,
        RenderTarget = 0x20
    }

    [Flags]
    public enum CpuAccessFlags
    {
        Read = 0x20000
    }

    [Flags]
    public enum ResourceOptionFlags
    {
        None = 0
    }

    public enum MapMode
    {
        Read = 1
    }

    [Flags]
    public enum MapFlags
    {
        None = 0
    }

    public struct Texture2DDescription
    {
        public uint Width;
        public uint Height;
        public uint MipLevels;
        public uint ArraySize;
        public Format Format;
        public SampleDescription SampleDescription;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CPUAccessFlags;
        public ResourceOptionFlags MiscFlags;
    }

    public struct MappedSubresource
    {
        public IntPtr DataPointer;
        public uint RowPitch;
    }

    public class ID3D11Device : StandInObject
    {
        public ID3D11DeviceContext ImmediateContext { get; } = new ID3D11DeviceContext();

        public ID3D11Texture2D CreateTexture2D(Texture2DDescription description)
        {
            return new ID3D11Texture2D { Description = description };
        }
    }

    public class ID3D11Resource : StandInObject
    {
    }

    public class ID3D11Texture2D : ID3D11Resource
    {
        private Texture2DDescription description;
        internal byte[] Pixels = new byte[0];
        internal GCHandle Pin;

        public Texture2DDescription Description
        {
            get => description;
            internal set
            {
                description = value;
                Pixels = new byte[RowPitch * value.Height];
            }
        }

        // Four bytes a pixel, as in the 32-bit formats the program uses.
        internal uint RowPitch => description.Width * 4;
    }

    public class ID3D11DeviceContext : StandInObject
    {
        public void CopyResource(ID3D11Resource destination, ID3D11Resource source)
        {
            if (destination is ID3D11Texture2D target && source is ID3D11Texture2D texture)
            {
                Buffer.BlockCopy(texture.Pixels, 0, target.Pixels, 0, Math.Min(texture.Pixels.Length, target.Pixels.Length));
            }
        }

        public MappedSubresource Map(ID3D11Resource resource, uint subresource, MapMode mode = MapMode.Read, MapFlags flags = MapFlags.None)
        {
            var texture = (ID3D11Texture2D)resource;
            texture.Pin = GCHandle.Alloc(texture.Pixels, GCHandleType.Pinned);
            return new MappedSubresource { DataPointer = texture.Pin.AddrOfPinnedObject(), RowPitch = texture.RowPitch };
        }

        public void Unmap(ID3D11Resource resource, uint subresource = 0)
        {
            var texture = (ID3D11Texture2D)resource;
            if (texture.Pin.IsAllocated)
            {
                texture.Pin.Free();
            }
        }
    }
}
