/*
 * 33-byte header for request and response messages: one flag byte (1 for a request), then the
 * message Guid, then the device Guid. CopyTo writes this layout and Parse reads it back, handing
 * any bytes after the header to the caller as rest. Two headers are equal only when the flag and
 * both ids all match.
 */
using System;
using AlveNix.Mellalio.Core.Networking;

namespace AlveNix.Mellalio.Core.Agent
{
    public class RPCHeader : ICopyable
    {
        public static readonly int LENGTH = 1 + 16 + 16;

        // IsRequest indicates if Packet is request or response
        public readonly bool IsRequest;
        public readonly Guid MessageId;
        public readonly Guid DeviceId;

        public RPCHeader(bool isRequest, Guid messageId, Guid deviceId)
        {
            this.IsRequest = isRequest;
            this.MessageId = messageId;
            this.DeviceId = deviceId;
        }

        /// <summary>
        /// Rebuilds a Guid from 16 bytes starting at offset. The first three fields are read with
        /// BitConverter in host byte order and the last eight bytes one at a time, which on a
        /// little-endian host matches the layout Guid.ToByteArray writes in CopyTo.
        /// </summary>
        private static Guid MemblockToGuid(MemBlock mb, int offset)
        {
            Int32 a = BitConverter.ToInt32((byte[])mb.Slice(offset, 4)
                , 0);
            Int16 b = BitConverter.ToInt16((byte[])mb.Slice(offset += 4, 2), 0);
            Int16 c = BitConverter.ToInt16((byte[])mb.Slice(offset += 2, 2), 0);
            byte d = mb[offset += 2];
            byte e = mb[offset += 1];
            byte f = mb[offset += 1];
            byte g = mb[offset += 1];
            byte h = mb[offset += 1];
            byte i = mb[offset += 1];
            byte j = mb[offset += 1];
            byte k = mb[offset += 1];
            return new Guid(a, b, c, d, e, f, g, h, i, j, k);
        }

        public static RPCHeader Parse(MemBlock mb, out MemBlock rest)
        {
            // Any flag byte other than 1, not just 0, parses as a response.
            bool isRequest = mb[0] == 1;
            Guid messageId = MemblockToGuid(mb, 1);
            Guid deviceId = MemblockToGuid(mb, 17);
            rest = null;
            // rest is null when the block holds exactly 33 bytes.
            if (mb.Length != RPCHeader.LENGTH)
            {
                rest = mb.Slice(RPCHeader.LENGTH);
            }
            return new RPCHeader(isRequest, messageId, deviceId);
        }

        public int CopyTo(byte[] dest, int off)
        {
            byte isRequestByte = (byte)(IsRequest ? 1 : 0);
            dest[off] = isRequestByte;
            System.Array.Copy(MessageId.ToByteArray(), 0, dest, off + 1, 16);
            System.Array.Copy(DeviceId.ToByteArray(), 0, dest, off + 17, 16);

            return RPCHeader.LENGTH;
        }

        public int Length
        {
            get
            {
                return RPCHeader.LENGTH;
            }
        }

        public override int GetHashCode()
        {
            // XOR of the three hashes, so headers that Equals treats as equal hash alike.
            return IsRequest.GetHashCode() ^
                MessageId.GetHashCode() ^ DeviceId.GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (object.ReferenceEquals(this, o))
            {
                return true;
            }

            RPCHeader oa = o as RPCHeader;
            if (oa != null)
            {
                return IsRequest.Equals(oa.IsRequest) &&
                    MessageId.Equals(oa.MessageId) &&
                    DeviceId.Equals(oa.DeviceId);
            }

            return false;
        }
    }
}
