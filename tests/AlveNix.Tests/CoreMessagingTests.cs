using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AlveNix.Mellalio.Core.Agent;
using AlveNix.Mellalio.Core.Http;
using AlveNix.Mellalio.Core.Messaging;
using AlveNix.Mellalio.Core.Networking;
using AlveNix.Mellalio.Core.Util;
using AlveNix.Mellalio.Core.XmlRpc;
using DorlaRix.Backend;
using Xunit;

namespace AlveNix.Tests
{
    public class CoreMessagingTests
    {
        class Collector : IDataHandler
        {
            public readonly BlockingCollection<Tuple<PType, byte[]>> Packets = new BlockingCollection<Tuple<PType, byte[]>>();

            public void HandleData(MemBlock b, ISender return_path, PType ptype, object state)
            {
                Packets.Add(Tuple.Create(ptype, (byte[])b));
            }

            // Variable-length packets may arrive in several pieces, each with the packet's PType.
            public byte[] Take(PType expected, int length)
            {
                var data = new List<byte>();
                while (data.Count < length)
                {
                    Assert.True(Packets.TryTake(out var piece, 10000), "packet not received");
                    Assert.Equal(expected, piece.Item1);
                    data.AddRange(piece.Item2);
                }
                return data.ToArray();
            }
        }

        static byte[] Bytes(int length, int seed)
        {
            var data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        [Fact]
        public async System.Threading.Tasks.Task TcpEdgesExchangeEncryptedPacketsOverLoopback()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            using var accepted = listener.AcceptTcpClient();
            listener.Stop();

            var key = Encoding.ASCII.GetBytes("shared key");
            var sender = new TcpEdge(new NetworkConnection(client.GetStream()), new BufferAllocator(TcpEdge.MAXBUFFER), key);
            var receiver = new TcpEdge(new NetworkConnection(accepted.GetStream()), new BufferAllocator(TcpEdge.MAXBUFFER), key);
            var collector = new Collector();
            receiver.Subscribe(collector, null);
            var ptype = new PType("rpc");

            foreach (var (length, variable) in new[] { (100, false), (300, true), (TcpEdge.MAXBUFFER * 3, false), (TcpEdge.MAXBUFFER * 6, true) })
            {
                var payload = Bytes(length, length);
                await sender.Send(MemBlock.Concat(new ICopyable[] { ptype, MemBlock.Reference(payload) }), variable);
                Assert.Equal(payload, collector.Take(ptype, length));
            }
            Assert.False(sender.IsClosed || receiver.IsClosed);

            // Sends that overlap arrive whole, and the last write is kept.
            var burst = Enumerable.Range(0, 50).Select(i => Bytes(100 + i, i)).ToArray();
            await System.Threading.Tasks.Task.WhenAll(burst.Select(p => sender.Send(MemBlock.Concat(new ICopyable[] { ptype, MemBlock.Reference(p) }), false)));
            Assert.Equal(burst, burst.Select(p => collector.Take(ptype, 1)).OrderBy(p => p.Length));
            Assert.InRange(sender.LastWrite, DateTime.Now.AddMinutes(-1), DateTime.Now);

            // The wire carries the length prefix and RC4 ciphertext, never the plain bytes.
            var raw = new MemoryStream();
            var plain = MemBlock.Concat(new ICopyable[] { ptype, MemBlock.Reference(Encoding.ASCII.GetBytes("visible text")) });
            await new TcpEdge(new NetworkConnection(raw), new BufferAllocator(64), key).Send(plain, false);
            var wire = raw.ToArray();
            Assert.Equal(4 + plain.Length, wire.Length);
            var clear = new ARC4Managed().CreateDecryptor(key, null).TransformFinalBlock(wire, 0, wire.Length);
            Assert.Equal(plain.Length, BitConverter.ToInt32(clear, 0));
            Assert.Equal((byte[])plain, clear.Skip(4).ToArray());
            Assert.DoesNotContain("visible", Encoding.ASCII.GetString(wire));
            // RC4 test vector: key "Key", plaintext "Plaintext".
            Assert.Equal(Convert.FromHexString("BBF316E8D940AF0AD3"), new ARC4Managed().CreateEncryptor(Encoding.ASCII.GetBytes("Key"), null)
                .TransformFinalBlock(Encoding.ASCII.GetBytes("Plaintext"), 0, 9));
        }

        [Fact]
        public void HeadersSurviveCopyToThenParseWithAndWithoutRest()
        {
            var rpc = new RPCHeader(true, Guid.NewGuid(), Guid.NewGuid());
            var ft = new FTHeader(Guid.NewGuid());
            var tail = new byte[] { 7, 8, 9 };
            var packet = (byte[])MemBlock.Concat(new ICopyable[] { rpc, ft, MemBlock.Reference(tail) });

            Assert.Equal(rpc, RPCHeader.Parse(MemBlock.Reference(packet), out var afterRpc));
            Assert.Equal(ft, FTHeader.Parse(afterRpc, out var afterFt));
            Assert.Equal(tail, (byte[])afterFt);

            Assert.Equal(rpc, RPCHeader.Parse(MemBlock.Reference(packet, 0, RPCHeader.LENGTH), out var none));
            Assert.Null(none);
            Assert.Equal(ft, FTHeader.Parse(afterRpc.Slice(0, FTHeader.LENGTH), out none));
            Assert.Null(none);
            Assert.False(RPCHeader.Parse(MemBlock.Reference(new byte[RPCHeader.LENGTH]), out none).IsRequest);
        }

        [Fact]
        public void XmlRpcRequestsAndResponsesRoundTripEveryValueKind()
        {
            var when = new DateTime(2024, 2, 29, 13, 5, 9);
            var inner = new XmlRpcStruct { { "n", "a<b&c" }, { "list", new[] { 1, 2 } } };
            var args = new object[] { 42, true, "line\r\nnext", 2.5, when, new byte[] { 0, 255, 3 }, inner,
                new object[] { "x", false }, new[] { "s" }, 3000000000u, 7L, " " };
            var id = Guid.NewGuid();
            var device = Guid.NewGuid();

            var request = new XmlRpcOutgoingControlMessage(XmlRpcMethod.GetDeviceInfo, args, device, true);
            var readRequest = new XmlRpcIncomingControlMessage(request.ToString(), id, device, true).GetRequest;
            Assert.Equal("getdeviceinfo", readRequest.method);
            var read = readRequest.args;
            Assert.Equal(new object[] { 42, true, "line\r\nnext", 2.5, when, new byte[] { 0, 255, 3 } }, read.Take(6));
            var readStruct = Assert.IsType<XmlRpcStruct>(read[6]);
            Assert.Equal("a<b&c", readStruct["n"]);
            Assert.Equal(new object[] { 1, 2 }, (object[])readStruct["list"]);
            Assert.Equal(new object[] { "x", false }, (object[])read[7]);
            Assert.Equal(new object[] { "s" }, (object[])read[8]);
            Assert.Equal(new object[] { 3000000000d, 7, " " }, read.Skip(9));

            var response = new XmlRpcOutgoingControlMessage(XmlRpcMethod.Empty, new object[] { "OK", new Hashtable { { "i", "1" } } }, device, false);
            var retVal = (object[])new XmlRpcIncomingControlMessage(response.ToString(), id, device, false).GetResponse.retVal;
            Assert.Equal("OK", retVal[0]);
            Assert.Equal("1", ((Hashtable)retVal[1])["i"]);

            // A bare value is a string and <int> is the same as <i4>.
            var bare = new XmlRpcSerializer().DeserializeResponse(new StringReader(
                "<methodResponse><params><param><value><array><data><value>plain</value><value><int>-3</int></value></data></array></value></param></params></methodResponse>"), null);
            Assert.Equal(new object[] { "plain", -3 }, (object[])bare.retVal);

            var fault = XmlRpcResponse.FromFault(4, "bad login");
            var stream = new MemoryStream();
            new XmlRpcSerializer().SerializeResponse(stream, fault);
            var readFault = new XmlRpcSerializer().DeserializeResponse(new StringReader(Encoding.UTF8.GetString(stream.ToArray())), null);
            Assert.True(readFault.IsFault);
            Assert.Equal(4, readFault.Fault.faultCode);
            Assert.Equal("bad login", readFault.Fault.faultString);
            Assert.Null(readFault.retVal);

            Assert.Throws<XmlRpcException>(() => new XmlRpcSerializer().DeserializeRequest(new StringReader("<methodResponse/>"), null));
        }

        [Fact]
        public void HttpHandlerReadsWhatConnectionWrites()
        {
            var stream = new MemoryStream();
            var messageId = Guid.NewGuid();
            var headers = Messages.MessageId + ": " + messageId + "\r\n" + Messages.DeviceId + ": " + Guid.Empty;
            new Connection(stream).WriteEntireRequestFromString(headers, "/RPC2", "<x>\u00e9</x>");
            new Connection(stream).WriteEntireResponseFromString(404, headers, null);
            stream.Position = 0;

            var handler = new HttpHandler();
            handler.Process(stream);
            Assert.True(handler.IsRequest);
            Assert.Equal("<x>\u00e9</x>", handler.Content);
            Assert.Equal(messageId.ToString(), handler.UnknownRequestHeaders[Messages.MessageId]);
            Assert.Equal(Guid.Empty.ToString(), handler.UnknownRequestHeaders[Messages.DeviceId]);
            Assert.Throws<ApplicationException>(() => handler.StatusCode);

            // The same handler reads the next message on the stream; an empty body leaves no content.
            handler.Process(stream);
            Assert.False(handler.IsRequest);
            Assert.Equal(404, handler.StatusCode);
            Assert.Null(handler.Content);
            Assert.Equal(messageId.ToString(), handler.UnknownRequestHeaders[Messages.MessageId]);

            var noLength = new MemoryStream(Encoding.ASCII.GetBytes("POST /RPC2 HTTP/1.1\r\nMessageId: 1\r\n\r\n<x/>"));
            var error = Assert.Throws<ApplicationException>(() => new HttpHandler().Process(noLength));
            Assert.Equal("HTTP cannot get content length header", error.Message);
        }

        [Fact]
        public void XmlRpcMethodFromStringFindsRegisteredNamesAndMakesUnknownOnes()
        {
            XmlRpcMethod.Register("custommethod");
            Assert.Same(XmlRpcMethod.FromString("custommethod"), XmlRpcMethod.FromString("custommethod"));

            var unknown = XmlRpcMethod.FromString("nosuchmethod");
            Assert.Equal("nosuchmethod", unknown.ToString());
            Assert.NotSame(unknown, XmlRpcMethod.FromString("nosuchmethod"));
            Assert.True(XmlRpcMethod.FromString("ping") == XmlRpcMethod.Ping);
        }

        [Fact]
        public void BuffReadThrowsWhenTheStreamEndsEarly()
        {
            var buffer = new byte[100];
            var read = new BuffRead(new MemoryStream(Bytes(60, 1)));
            var error = Assert.Throws<EndOfStreamException>(() => read.BufferedRead(buffer, 0, 100));
            Assert.Contains("40 bytes left", error.Message);
            Assert.Equal(Bytes(60, 1), buffer.Take(60));

            Assert.Throws<EndOfStreamException>(() => read.ReadAvailable());
            Assert.Equal(new byte[] { 1, 2 }, new BuffRead(new MemoryStream(new byte[] { 1, 2 })).ReadAvailable());
        }
    }
}
