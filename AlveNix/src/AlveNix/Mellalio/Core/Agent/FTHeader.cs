/*
 * Fixed 16-byte header holding one device Guid: CopyTo writes it and Parse reads it back,
 * returning any following bytes separately. Equality and hash depend on the device id alone.
 */
using System;
using AlveNix.Mellalio.Core.Networking;

namespace AlveNix.Mellalio.Core.Agent
{
    public class FTHeader : ICopyable
    {
        public static readonly int LENGTH = 16;

        public readonly Guid DeviceId;

        public FTHeader(Guid deviceId)
        {
            this.DeviceId = deviceId;
        }

        public static FTHeader Parse(MemBlock mb, out MemBlock rest)
        {
            // The first 16 bytes go through the Guid byte-array constructor, the same layout
            // ToByteArray gives in CopyTo, so a written header parses back to an equal one.
            Guid deviceId = new Guid((byte[])MemBlock.Reference((byte[])mb, 0, FTHeader.LENGTH));
            rest = null;
            // rest stays null when the block is exactly the header; otherwise it is everything
            // after byte 16.
            if (mb.Length != FTHeader.LENGTH)
            {
                rest = mb.Slice(FTHeader.LENGTH);
            }
            return new FTHeader(deviceId);
        }

        public int CopyTo(byte[] dest, int off)
        {
            System.Array.Copy(DeviceId.ToByteArray(), 0, dest, off, FTHeader.LENGTH);

            return FTHeader.LENGTH;
        }

        public int Length
        {
            get
            {
                return FTHeader.LENGTH;
            }
        }

        public override int GetHashCode()
        {
            return DeviceId.GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (object.ReferenceEquals(this, o))
            {
                return true;
            }

            FTHeader oa = o as FTHeader;
            if (oa != null)
            {
                return DeviceId == oa.DeviceId;
            }

            return false;
        }
    }
}
