/*
 * Carries an ARC4-encrypted stream of length-prefixed packets over an INetworkConnection. Send
 * encrypts a 4-byte little-endian length, negative for variable-length packets, together with the
 * payload. ReceiveState is started by the TcpEdge constructor and loops reading prefix and then
 * body, decrypting with a decryptor made from the same key. It passes each PType and payload to
 * ReceivedPacketEvent and from there to the subscriber. Receive regions come from a shared
 * BufferAllocator taken under a lock on it, and a read or send failure closes the edge, which ends
 * the read loop and raises Closed.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Security.Cryptography;
using AlveNix.Mellalio.Core.Networking;
using AlveNix.Mellalio.Core.Util;

namespace AlveNix.Mellalio.Core.Agent
{
    /// <summary>
    /// Tracks the read in progress: buffer, offset and length give the reserved region,
    /// currentOffset and remainingLength the next read, and readingSize whether the prefix or the
    /// body is being read. crypt is a stream cipher whose state runs across packets, so each
    /// received byte must go through Decrypt once, in arrival order.
    /// </summary>
    class ReceiveState
    {
        private byte[] buffer;

        private int offset;
        private int length;
        private int currentOffset;
        private int remainingLength;
        private int size;
        /// <summary>
        /// Set by a negative prefix; such a packet is delivered in pieces as they arrive rather
        /// than once complete.
        /// </summary>
        private bool VarLengthPacket;
        private bool readingSize;
        private bool isNewBuffer = false;
        private readonly TcpEdge edge;
        private readonly BufferAllocator bufferAllocator;
        /// <summary>
        /// The PType parsed from the first piece of a variable-length packet, reused for its later
        /// pieces.
        /// </summary>
        private PType ptype = null;
        ICryptoTransform crypt;

        public ReceiveState(
            TcpEdge edge,
            BufferAllocator bufferAllocator,
            byte[] key)
        {
            crypt = new ARC4Managed().CreateDecryptor(key, null);
            this.edge = edge;
            this.bufferAllocator = bufferAllocator;
        }

        /// <summary>
        /// Restarts both offsets at the region start; isNewBuffer marks a dedicated array that
        /// Decrypt decrypts in place.
        /// </summary>
        protected void Reset(byte[] buffer,
          int offset, int length, bool readingSize, bool isNewBuffer)
        {
            this.buffer = buffer;
            this.offset = offset;
            this.length = length;
            this.currentOffset = offset;
            this.remainingLength = length;
            this.readingSize = readingSize;
            this.isNewBuffer = isNewBuffer;
        }

        // Recieve data packet from the other end
        public void Receive()
        {
            // First read size
            if (buffer == null)
            {
                // A null buffer means no packet is under way, so 4 bytes are reserved for the next
                // prefix; the allocator lock makes reading Offset and advancing past it one step.
                lock (bufferAllocator)
                {
                    Reset(bufferAllocator.Buffer,
                        bufferAllocator.Offset, TcpEdge.LENGTH, true, false);

                    bufferAllocator.AdvanceBuffer(TcpEdge.LENGTH);
                }
            }

            try
            {
                INetworkConnection toRead = edge.Network;

                // Reads ask for at most MaxSize bytes, so a long body arrives over several reads,
                // each handled by EndRead.
                IAsyncResult ar =
                    toRead.BeginRead(buffer, currentOffset,
                        Math.Min(remainingLength, bufferAllocator.MaxSize),
                        ReceiveCallback,
                        toRead);

                if (ar.CompletedSynchronously)
                {
                    EndRead(ar);
                    if (!edge.IsClosed)
                    {
                        // there might be a stack overflow otherwise
                        ThreadPool.QueueUserWorkItem(delegate
                        {
                            Receive();
                        });
                    }
                }
            }
            catch (Exception)
            {
                // A failure to start the read drops the partial packet and closes the edge, ending
                // the loop.
                buffer = null;
                ptype = null;
                edge.Close();
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            // Receive already finishes synchronous completions; handling them here too would call
            // EndRead twice.
            if (ar.CompletedSynchronously)
            {
                return;
            }

            EndRead(ar);
            if (!edge.IsClosed)
            {
                Receive();
            }
        }

        private void EndRead(IAsyncResult ar)
        {
            int read = 0;
            try
            {
                // Zero bytes means the other end closed the stream.
                if ((read = ((INetworkConnection)ar.AsyncState).EndRead(ar)) == 0)
                {
                    edge.Close();
                }

                if (read > 0)
                {
                    int resultOffset;
                    byte[] resultBuffer;
                    bool isNewBufferSet = false;

                    remainingLength -= read;
                    if (remainingLength == 0)
                    {
                        if (readingSize)
                        {
                            // The whole prefix is decrypted into a fresh allocator region and read
                            // as a host-order Int32, while Send writes it little-endian.
                            resultBuffer = Decrypt(buffer, offset, TcpEdge.LENGTH, out resultOffset);
                            size = BitConverter.ToInt32(resultBuffer, resultOffset);
                            // For example, a prefix of -300 marks a 300-byte variable-length body.
                            // A prefix of Int32.MinValue makes Math.Abs throw, and the catch below
                            // closes the edge.
                            VarLengthPacket = size < 0;
                            size = Math.Abs(size);
                            // A fixed-length body larger than MaxSize gets its own array and is
                            // read whole; other bodies get an allocator region of at most MaxSize
                            // bytes, which a variable-length body reuses for every piece.
                            if (!VarLengthPacket && size > bufferAllocator.MaxSize)
                            {
                                buffer = new byte[size];
                                isNewBufferSet = true;
                                Reset(buffer, 0, size, false, true);
                            }
                            else
                            {
                                lock (bufferAllocator)
                                {
                                    // Both branches already set currentOffset to the new region,
                                    // so isNewBufferSet skips the advance at the end of this
                                    // method.
                                    isNewBufferSet = true;
                                    Reset(bufferAllocator.Buffer,
                                        bufferAllocator.Offset, size, false, false);

                                    bufferAllocator.AdvanceBuffer(Math.Min(size,
                                        bufferAllocator.MaxSize));
                                }
                            }
                        }
                        else // when not a new read
                        {
                            try
                            {
                                MemBlock memBlock;
                                // The last piece of a variable-length packet is handled like the
                                // earlier pieces, and its PType is parsed from it when it is also
                                // the first piece.
                                if (VarLengthPacket)
                                {
                                    resultBuffer = Decrypt(buffer, currentOffset, read, out resultOffset);
                                    if (ptype == null)
                                    {
                                        ptype = PType.Parse(MemBlock.Reference(resultBuffer, resultOffset, read),
                                                            out memBlock);
                                    }
                                    else
                                    {
                                        memBlock = MemBlock.Reference(resultBuffer, resultOffset, read);
                                    }
                                    edge.ReceivedPacketEvent(memBlock, ptype);
                                }
                                else
                                {
                                    // A fixed-length packet is decrypted only now, all size bytes
                                    // from the region start, then split into PType and payload.
                                    resultBuffer = Decrypt(buffer, offset, size, out resultOffset);
                                    PType ptype = PType.Parse(MemBlock.Reference(resultBuffer, resultOffset, size),
                                        out memBlock);
                                    edge.ReceivedPacketEvent(memBlock, ptype);
                                }
                            }
                            finally
                            {
                                // Clearing buffer even when delivery throws makes the next Receive
                                // start with a new prefix.
                                buffer = null;
                                ptype = null;
                            }
                        }
                    }
                    else if (!readingSize)
                    {
                        // Inside a body, a partial fixed-length read waits for more bytes, while a
                        // partial variable-length read is decrypted and delivered now.
                        if (VarLengthPacket)
                        {
                            resultBuffer = Decrypt(buffer, currentOffset, read, out resultOffset);
                            MemBlock memBlock;
                            if (ptype == null)
                            {
                                ptype = PType.Parse(MemBlock.Reference(resultBuffer, resultOffset, read), out memBlock);
                            }
                            else
                            {
                                memBlock = MemBlock.Reference(resultBuffer, resultOffset, read);
                            }
                            edge.ReceivedPacketEvent(memBlock, ptype);
                        }
                    }

                    // A variable-length piece is already decrypted into its own region, so the
                    // next piece is read into the same reserved region.
                    if (!isNewBufferSet && (readingSize || !VarLengthPacket))
                    {
                        currentOffset += read;
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is logged and the edge closed, so Receive is not called again.
                Logger.Information("Closing Edge in ReceiveState - " + Ex.Message);
                Logger.Information("Stack - " + Ex.StackTrace);
                if (Ex.InnerException != null)
                {
                    Logger.Information("Inner - " + Ex.InnerException.Message);
                }

                edge.Close();
            }
        }

        /// <summary>
        /// Output goes to the dedicated array at index 0 when isNewBuffer is set, otherwise to
        /// length bytes newly reserved from the allocator. A short cipher result throws, which
        /// EndRead turns into closing the edge.
        /// </summary>
        private byte[] Decrypt(byte[] buffer, int offset, int length, out int resultOffset)
        {
            byte[] resultBuffer;
            if (isNewBuffer)
            {
                resultBuffer = buffer;
                resultOffset = 0;
            }
            else
            {
                lock (bufferAllocator)
                {
                    resultBuffer = bufferAllocator.Buffer;
                    resultOffset = bufferAllocator.Offset;
                    bufferAllocator.AdvanceBuffer(length);
                }
            }

            if (crypt.TransformBlock(buffer, offset,
                length, resultBuffer, resultOffset) != length)
            {
                throw new Exception("Decryption length failed");
            }
            return resultBuffer;
        }
    }

    class TcpEdge : SimpleSource, ISender
    {
        public static readonly int MAXPACKET = Int32.MaxValue;
        /// <summary>
        /// Payloads up to this size are built in packetBuffer after its 4-byte prefix slot; larger
        /// ones get a new array.
        /// </summary>
        public static readonly int MAXBUFFER = 32767;
        public static readonly int LENGTH = 4;

        /// <summary>
        /// Read again at each receive and send, so SwitchNetwork redirects later traffic while both
        /// cipher states carry on unchanged.
        /// </summary>
        public volatile INetworkConnection Network;
        private readonly ReceiveState receiveState;
        private volatile bool isClosed;
        private long lastRead;
        private long lastWrite;
        private ICryptoTransform crypt;
        private byte[] packetBuffer = new byte[MAXBUFFER + LENGTH];
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public TcpEdge(INetworkConnection network, BufferAllocator readBuffer, byte[] key)
        {
            crypt = new ARC4Managed().CreateEncryptor(key, null);
            this.Network = network;
            receiveState = new ReceiveState(this, readBuffer, key);
            // Reading starts here, so a packet arriving before Subscribe reaches Handle with no
            // subscriber and is dropped.
            receiveState.Receive();
        }

        public void SwitchNetwork(INetworkConnection network)
        {
            this.Network = network;
        }

        // Raised once, when the edge first closes (read end, read error or failed send).
        public event EventHandler Closed;

        public void Close()
        {
            bool wasClosed = isClosed;
            isClosed = true;
            if (!wasClosed && Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        public bool IsClosed
        {
            get
            {
                return isClosed;
            }
        }

        public DateTime LastRead
        {
            get
            {
                // Ticks are kept in a long through Interlocked so the 64-bit value is never read
                // torn; before the first packet this is DateTime.MinValue.
                return new DateTime(Interlocked.Read(ref lastRead));
            }
        }

        public DateTime LastWrite
        {
            get
            {
                return new DateTime(Interlocked.Read(ref lastWrite));
            }
        }

        public void ReceivedPacketEvent(MemBlock memBlock, PType ptype)
        {
            try
            {
                Interlocked.Exchange(ref lastRead, DateTime.Now.Ticks);
                // Handler exceptions are logged here rather than reaching EndRead, so a failing
                // handler does not close the edge.
                Handle(memBlock, this, ptype);
            }
            catch (Exception Ex)
            {
                Logger.Information("TcpEdge ReceivedPacketEvent - " + Ex.Message);
            }
        }

        // Sends the packet with its length prefix, negative for variable length packets. Sends run
        // one at a time: they share the packet buffer, and the cipher must run in the order the
        // bytes are written.
        public async Task Send(ICopyable data, bool lengthVariable)
        {
            int packetLength = data.Length;
            if (packetLength > MAXPACKET)
            {
                throw new Exception(string.Format("Packet too long: {0}", packetLength));
            }

            await sending.WaitAsync();
            try
            {
                byte[] buffer = packetBuffer;
                if (packetLength <= MAXBUFFER)
                {
                    data.CopyTo(packetBuffer, LENGTH);
                }
                else
                {
                    // The concat puts 4 zero bytes before the payload as the prefix slot.
                    buffer = (byte[])MemBlock.Concat(new ICopyable[] { MemBlock.Reference(new byte[LENGTH]), data });
                }

                if (lengthVariable)
                {
                    packetLength = packetLength * -1;
                }

                try
                {
                    // The length is written little-endian by hand: a 300-byte variable-length
                    // payload gives -300, bytes D4 FE FF FF, and 304 bytes are encrypted and sent.
                    buffer[0] = (byte)packetLength;
                    buffer[1] = (byte)(packetLength >> 8);
                    buffer[2] = (byte)(packetLength >> 16);
                    buffer[3] = (byte)(packetLength >> 24);

                    byte[] cryptBuffer = new byte[Math.Abs(packetLength) + LENGTH];
                    await Task.Factory.StartNew(() =>
                        crypt.TransformBlock(buffer, 0, cryptBuffer.Length, cryptBuffer, 0));

                    INetworkConnection toWrite = Network;
                    await Task.Factory.FromAsync<byte[], int, int>(Network.BeginWrite, toWrite.EndWrite,
                        cryptBuffer, 0, cryptBuffer.Length, null);
                    Interlocked.Exchange(ref lastWrite, DateTime.Now.Ticks);
                }
                catch (Exception Ex)
                {
                    // A failed write is logged and closes the edge; the returned task still
                    // completes without an exception.
                    Logger.Information("TcpEdge Send - " + Ex.Message);
                    Close();
                }
            }
            finally
            {
                sending.Release();
            }
        }
    }
}
