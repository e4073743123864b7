using System;

namespace AlveNix.Mellalio.Core.Agent
{
    // A view of a range of a byte array; slices share the array, the byte[] cast copies.
    public class MemBlock : ICopyable
    {
        private readonly byte[] buffer;
        private readonly int offset;
        private readonly int length;

        private MemBlock(byte[] buffer, int offset, int length)
        {
            if (offset < 0 || length < 0 || offset + length > buffer.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            this.buffer = buffer;
            this.offset = offset;
            this.length = length;
        }

        public static MemBlock Reference(byte[] data)
        {
            return new MemBlock(data, 0, data.Length);
        }

        public static MemBlock Reference(byte[] data, int offset, int length)
        {
            return new MemBlock(data, offset, length);
        }

        public static MemBlock Concat(ICopyable[] parts)
        {
            int total = 0;
            foreach (ICopyable part in parts)
            {
                total += part.Length;
            }
            byte[] data = new byte[total];
            int off = 0;
            foreach (ICopyable part in parts)
            {
                off += part.CopyTo(data, off);
            }
            return new MemBlock(data, 0, total);
        }

        public MemBlock Slice(int off)
        {
            return Slice(off, length - off);
        }

        public MemBlock Slice(int off, int len)
        {
            if (off < 0 || len < 0 || off + len > length)
            {
                throw new ArgumentOutOfRangeException("off");
            }
            return new MemBlock(buffer, offset + off, len);
        }

        public byte this[int index]
        {
            get
            {
                if (index < 0 || index >= length)
                {
                    throw new IndexOutOfRangeException();
                }
                return buffer[offset + index];
            }
        }

        public int Length
        {
            get
            {
                return length;
            }
        }

        public int CopyTo(byte[] dest, int off)
        {
            Array.Copy(buffer, offset, dest, off, length);
            return length;
        }

        public static explicit operator byte[](MemBlock mb)
        {
            byte[] copy = new byte[mb.length];
            mb.CopyTo(copy, 0);
            return copy;
        }
    }
}
