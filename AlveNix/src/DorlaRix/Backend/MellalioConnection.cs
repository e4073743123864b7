using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.Agent;
using AlveNix.Mellalio.Core.Messaging;
using AlveNix.Mellalio.Core.XmlRpc;
using AlveNix.Mellalio.Core.XmlRpc.Exceptions;
using DorlaRix.Backend.Net;
using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
	/// <summary>
	/// The connection to a device through the tunnel: TLS to the tunnel, an XML-RPC login (over
	/// HTTP/1.1, as on the control channel) with the tunnel session, the console session, the ARC4
	/// key and the VNC settings, answered with the device session; then a DeviceChannel on the same
	/// stream. Replies are matched to their requests by MessageId. The proxy (port 0 from Device:
	/// none) is not used.
	/// </summary>
	internal class MellalioConnection : IMellalioConnection
	{
		private readonly ILoginSession loginSession;
		private readonly ConcurrentDictionary<Guid, TaskCompletionSource<object>> pending = new ConcurrentDictionary<Guid, TaskCompletionSource<object>> ();
		private readonly TaskCompletionSource<bool> closed = new TaskCompletionSource<bool> ();
		private TcpClient client;
		private DeviceChannel channel;
		private RelayManager relay;
		private Hashtable handshake;

		public MellalioConnection (string proxyHost, int proxyPort, string tunnelHost, int tunnelPort, int protocolVersion, ILoginSession loginSession, ISettings settings)
		{
			this.loginSession = loginSession;
		}

		/// <summary>
		/// Protocol version 1 is this connection itself.
		/// </summary>
		public IMellalioConnection CreateConnection ()
		{
			return this;
		}

		public event EventHandler Disconnected;
		public event Action<string> ShellReceived;
		public event Action<Guid> PingReceived;

		public string Name { get; set; }
		public string VncTunnelDns { get; set; }
		public string VncPassword { get; set; }
		public string RelaySession { get; set; }
		public byte[] Key { get; set; }
		public string Error { get; set; }
		public bool IsConnecting { get; private set; }

		public bool IsConnected {
			get { return channel != null && !channel.IsClosed; }
		}

		public string Session {
			get { return handshake == null ? null : handshake [Mellalio2SlaveProtocol.KEY_SESSION] as string; }
		}

		public string WSAddress {
			get { return handshake == null ? null : handshake [Mellalio2SlaveProtocol.KEY_WSADDRESS] as string; }
		}

		public string ExternalIP {
			get { return handshake == null ? null : handshake [Mellalio2SlaveProtocol.KEY_EXTERNAL_IP] as string; }
		}

		public async Task Login (DnsEndPoint endPoint, string session)
		{
			try {
				IsConnecting = true;
				await Task.Run (() => {
					client = new TcpClient (endPoint.Host, endPoint.Port);
					var ssl = new SslStream (client.GetStream ());
					ssl.AuthenticateAsClient (endPoint.Host);

					Key = Key ?? RandomNumberGenerator.GetBytes (16);
					var login = new XmlRpcStruct ();
					login.Add (Mellalio2SlaveProtocol.KEY_SESSION, session);
					login.Add (Mellalio2SlaveProtocol.KEY_CONSOLE_SESSION, loginSession.Id);
					login.Add (Mellalio2SlaveProtocol.KEY_KEY, Key);
					login.Add (Mellalio2SlaveProtocol.KEY_VNC_ADDRESS, VncTunnelDns ?? string.Empty);
					login.Add (Mellalio2SlaveProtocol.KEY_VNC_PASSWORD, VncPassword ?? string.Empty);
					XmlRpcMessage.BuildLoginMessage (login).Serialize (ssl);
					var response = XmlRpcMessage.Deserialize (ssl) as XmlRpcResponse;
					if (response == null) {
						throw new Exception ("No response received");
					}
					if (response.IsFault) {
						throw new XmlRpcBadLoginException ("login failed:" + response.Fault.faultString);
					}
					handshake = (Hashtable)response.retVal;

					channel = new DeviceChannel (ssl, Key);
					channel.ControlMessage += Received;
					channel.ObjectMessage += (header, reply) => Complete (header.MessageId, reply);
					channel.Relay += data => relay.RelayIn (data);
					channel.Closed += Closed;
				});
			} catch (Exception ex) {
				Error = ex.Message;
				if (client != null) {
					client.Close ();
				}
				throw;
			} finally {
				IsConnecting = false;
			}
		}

		/// <summary>
		/// Replies complete their request; of the device's requests, shell output and pings are
		/// passed on.
		/// </summary>
		private void Received (XmlRpcIncomingControlMessage message)
		{
			if (!message.IsRequest) {
				Complete (message.MessageId, message);
			} else if (message.GetRequest.method == XmlRpcMethod.CmdShellReceive && ShellReceived != null) {
				ShellReceived ((string)message.GetRequest.args [0]);
			} else if (message.GetRequest.method == XmlRpcMethod.Ping && PingReceived != null) {
				PingReceived (message.MessageId);
			}
		}

		private void Complete (Guid messageId, object reply)
		{
			TaskCompletionSource<object> waiting;
			if (pending.TryRemove (messageId, out waiting)) {
				waiting.TrySetResult (reply);
			}
		}

		private void Closed ()
		{
			foreach (TaskCompletionSource<object> waiting in pending.Values) {
				waiting.TrySetException (new IOException ("The device connection closed."));
			}
			if (relay != null) {
				relay.Dispose ();
			}
			closed.TrySetResult (true);
			if (Disconnected != null) {
				Disconnected (this, EventArgs.Empty);
			}
		}

		private async Task<object> SendWait (Guid messageId, Func<Task> send)
		{
			var reply = new TaskCompletionSource<object> (TaskCreationOptions.RunContinuationsAsynchronously);
			pending [messageId] = reply;
			try {
				await send ();
				return await reply.Task;
			} finally {
				pending.TryRemove (messageId, out reply);
			}
		}

		public async Task<IControlMessage> SendMessageWait (IControlMessage message)
		{
			return (IControlMessage)await SendWait (message.MessageId, () => SendMessageNoWait (message));
		}

		public Task<object> SendMessageWait (object request)
		{
			var header = new RPCHeader (true, Guid.NewGuid (), new Guid (Session));
			return SendWait (header.MessageId, () => channel.Send (header, request));
		}

		public Task SendMessageNoWait (IControlMessage message)
		{
			return channel.Send ((XmlRpcOutgoingControlMessage)message);
		}

		public int CreateRelayChannel ()
		{
			relay = new RelayManager ();
			relay.RelayOut += channel.SendRelay;
			return relay.Start ();
		}

		public Task AcceptClientForRelaying ()
		{
			return relay.WaitForClientConnection ();
		}

		public Task Connect ()
		{
			throw new NotSupportedException ("A device connection opens with Login.");
		}

		public Task Connect (string host)
		{
			return Connect ();
		}

		/// <summary>
		/// Incoming packets are handled as they arrive; this completes when the connection closes.
		/// </summary>
		public Task PumpMessages ()
		{
			return closed.Task;
		}

		public void Disconnect ()
		{
			if (client != null) {
				client.Close ();
			}
		}
	}
}
