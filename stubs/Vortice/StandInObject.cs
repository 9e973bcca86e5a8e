// Stand-in for the Vortice renderer (Vortice.Windows 3.x: Direct2D1, DirectWrite, DXGI, DCommon, WIC,
// Direct3D11), whose packages restore for net8+ only and whose native parts need Windows. This is the
// common base that stands in for SharpGen.Runtime.ComObject, which every Vortice interface class
// derives from: it holds no native object and draws nothing.
using System;
using System.Threading;

namespace Vortice
{
    public abstract class StandInObject : IDisposable
    {
        private static long lastPointer;

        // A distinct non-zero value per object, so that callers that test a resource's pointer
        // against zero see a live object.
        public IntPtr NativePointer { get; } = new IntPtr(Interlocked.Increment(ref lastPointer));

        // As ComObject.QueryInterface<T>(): the object itself where it already is a T, else the
        // interface of the same object, here a new stand-in of that type.
        public T QueryInterface<T>() where T : StandInObject, new()
        {
            return this as T ?? new T();
        }

        public void Dispose()
        {
        }
    }
}
