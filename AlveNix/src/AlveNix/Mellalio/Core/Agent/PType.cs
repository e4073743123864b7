using System;
using System.Text;

namespace AlveNix.Mellalio.Core.Agent
{
    // Protocol type in front of each packet: one length byte, then the name in UTF-8.
    public class PType : ICopyable
    {
        private readonly byte[] bytes;

        public readonly string Value;

        public PType(string value)
        {
            int count = Encoding.UTF8.GetByteCount(value);
            if (count > byte.MaxValue)
            {
                throw new ArgumentException("PType longer than 255 bytes", "value");
            }
            Value = value;
            bytes = new byte[count + 1];
            bytes[0] = (byte)count;
            Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, 1);
        }

        public static PType Parse(MemBlock mb, out MemBlock rest)
        {
            int count = mb[0];
            PType ptype = new PType(Encoding.UTF8.GetString((byte[])mb.Slice(1, count)));
            rest = mb.Slice(count + 1);
            return ptype;
        }

        public int CopyTo(byte[] dest, int off)
        {
            Array.Copy(bytes, 0, dest, off, bytes.Length);
            return bytes.Length;
        }

        public int Length
        {
            get
            {
                return bytes.Length;
            }
        }

        public override string ToString()
        {
            return Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object o)
        {
            PType other = o as PType;
            return other != null && other.Value == Value;
        }
    }
}
