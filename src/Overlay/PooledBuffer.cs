using System;
using System.Buffers;

namespace Overlay
{
    /// <summary>
    /// Manages pooled audio buffers for efficient zero-copy audio transmission
    /// </summary>
    public readonly struct PooledBuffer
    {
        public readonly byte[] Data;
        public readonly int Length;
        
        public PooledBuffer(byte[] buffer, int length)
        {
            Data = buffer;
            Length = length;
        }
        
        /// <summary>
        /// Create a new pooled buffer
        /// </summary>
        public static PooledBuffer Rent(int size)
        {
            var buffer = ArrayPool<byte>.Shared.Rent(size);
            // Length is the requested size, while the rented array may be longer, so readers must
            // go through AsSpan rather than Data.Length.
            return new PooledBuffer(buffer, size);
        }
        
        /// <summary>
        /// Get span of buffer data
        /// </summary>
        public ReadOnlySpan<byte> AsSpan()
        {
            if (Data != null)
            {
                // Limits the view to the requested size; a default struct has null Data and yields
                // an empty span.
                return Data.AsSpan(0, Length);
            }
            return ReadOnlySpan<byte>.Empty;
        }
        
        /// <summary>
        /// Return buffer to pool (only if pooled)
        /// </summary>
        public void Return()
        {
            if (Data != null)
            {
                try
                {
                    // The struct is copied by value, so every copy can call Return; callers must
                    // return each buffer exactly once.
                    ArrayPool<byte>.Shared.Return(Data);
                }
                catch
                {
                    // Buffer might not be from pool, ignore
                }
            }
        }
    }
}
