using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.Agent;

namespace DorlaRix.Backend
{
	/// <summary>
	/// Relays one local client (a VNC viewer) over the device channel: Start listens on a free
	/// 127.0.0.1 port, WaitForClientConnection accepts the client and from then on hands what it
	/// writes to RelayOut; RelayIn writes what the device sent to the client.
	/// </summary>
	internal class RelayManager : IRelayManager, IDisposable
	{
		private readonly TcpListener listener = new TcpListener (IPAddress.Loopback, 0);
		private NetworkStream client;

		public event Func<byte[], Task> RelayOut;

		public int Start ()
		{
			listener.Start ();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		public async Task WaitForClientConnection ()
		{
			TcpClient accepted = await listener.AcceptTcpClientAsync ();
			listener.Stop ();
			client = accepted.GetStream ();
			Pump (client).IgnoreExceptions ();
		}

		private async Task Pump (NetworkStream from)
		{
			byte[] buffer = new byte[TcpEdge.MAXBUFFER];
			int read;
			using (from) {
				while ((read = await from.ReadAsync (buffer, 0, buffer.Length)) > 0) {
					await RelayOut ((byte[])MemBlock.Reference (buffer, 0, read));
				}
			}
		}

		public void RelayIn (MemBlock data)
		{
			if (client != null) {
				byte[] bytes = (byte[])data;
				client.Write (bytes, 0, bytes.Length);
			}
		}

		public void Dispose ()
		{
			listener.Stop ();
			if (client != null) {
				client.Dispose ();
			}
		}
	}
}
