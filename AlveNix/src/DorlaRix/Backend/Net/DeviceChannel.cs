using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.Agent;
using AlveNix.Mellalio.Core.Http;
using AlveNix.Mellalio.Core.Messaging;
using AlveNix.Mellalio.Core.Networking;

namespace DorlaRix.Backend.Net
{
	/// <summary>
	/// Either end of the device channel once the tunnel login is done: TcpEdge packets encrypted with
	/// the agreed key, of three PTypes: "xmlrpc" (RPCHeader, then one XML-RPC document as an HTTP/1.1
	/// message with MessageId and DeviceId headers), "object" (RPCHeader, then a [Serializable]
	/// request or response by BinaryFormatter) and "relay" (variable length, relay bytes).
	/// </summary>
	internal class DeviceChannel : IDataHandler
	{
		private static readonly PType XmlRpcType = new PType ("xmlrpc");
		private static readonly PType ObjectType = new PType ("object");
		private static readonly PType RelayType = new PType ("relay");

		private readonly TcpEdge edge;

		public event Action<XmlRpcIncomingControlMessage> ControlMessage;
		public event Action<RPCHeader, object> ObjectMessage;
		public event Action<MemBlock> Relay;
		public event Action Closed;

		public DeviceChannel (Stream stream, byte[] key)
		{
			edge = new TcpEdge (new NetworkConnection (stream), new BufferAllocator (TcpEdge.MAXBUFFER), key);
			edge.Subscribe (this, null);
			edge.Closed += (sender, e) => {
				stream.Dispose ();
				if (Closed != null) {
					Closed ();
				}
			};
		}

		public bool IsClosed {
			get { return edge.IsClosed; }
		}

		public Task Send (XmlRpcOutgoingControlMessage message)
		{
			var http = new MemoryStream ();
			string headers = Messages.MessageId + ": " + message.MessageId + "\r\n" + Messages.DeviceId + ": " + message.DeviceId;
			if (message.IsRequest) {
				new Connection (http).WriteEntireRequestFromString (headers, "/RPC2", message.ToString ());
			} else {
				new Connection (http).WriteEntireResponseFromString (200, headers, message.ToString ());
			}
			return Send (XmlRpcType, new RPCHeader (message.IsRequest, message.MessageId, message.DeviceId), http.ToArray (), false);
		}

		public Task Send (RPCHeader header, object value)
		{
			var data = new MemoryStream ();
			new BinaryFormatter ().Serialize (data, value);
			return Send (ObjectType, header, data.ToArray (), false);
		}

		public Task SendRelay (byte[] data)
		{
			return Send (RelayType, null, data, true);
		}

		private async Task Send (PType type, RPCHeader header, byte[] body, bool lengthVariable)
		{
			ICopyable[] parts = header == null
				? new ICopyable[] { type, MemBlock.Reference (body) }
				: new ICopyable[] { type, header, MemBlock.Reference (body) };
			if (edge.IsClosed) {
				throw new IOException ("The device channel is closed.");
			}
			await edge.Send (MemBlock.Concat (parts), lengthVariable);
		}

		public void HandleData (MemBlock b, ISender return_path, PType ptype, object state)
		{
			if (ptype.Equals (RelayType)) {
				if (Relay != null) {
					Relay (b);
				}
				return;
			}

			MemBlock rest;
			RPCHeader header = RPCHeader.Parse (b, out rest);
			if (ptype.Equals (ObjectType) && ObjectMessage != null) {
				ObjectMessage (header, new BinaryFormatter ().Deserialize (new MemoryStream ((byte[])rest)));
			} else if (ptype.Equals (XmlRpcType) && ControlMessage != null) {
				var http = new HttpHandler ();
				http.Process (new MemoryStream ((byte[])rest));
				ControlMessage (new XmlRpcIncomingControlMessage (http.Content,
					Guid.Parse (http.UnknownRequestHeaders [Messages.MessageId]),
					Guid.Parse (http.UnknownRequestHeaders [Messages.DeviceId]),
					http.IsRequest));
			}
		}
	}
}
