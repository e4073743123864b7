using System;

namespace AlveNix.Mellalio.Core.Networking
{
    /// <summary>
    /// Hands out consecutive regions of a shared buffer: a reader takes Buffer at Offset, then
    /// AdvanceBuffer(n) past what it used. At least MaxSize bytes always remain after Offset;
    /// when fewer would remain, a fresh buffer is started (earlier regions stay with their users).
    /// </summary>
    internal class BufferAllocator
    {
        private readonly int bufferSize;

        public BufferAllocator(int maxSize)
        {
            MaxSize = maxSize;
            bufferSize = maxSize * 4;
            Buffer = new byte[bufferSize];
        }

        public byte[] Buffer { get; private set; }

        public int Offset { get; private set; }

        public int MaxSize { get; private set; }

        public void AdvanceBuffer(int count)
        {
            Offset += count;
            if (Buffer.Length - Offset < MaxSize)
            {
                Buffer = new byte[bufferSize];
                Offset = 0;
            }
        }
    }
}
