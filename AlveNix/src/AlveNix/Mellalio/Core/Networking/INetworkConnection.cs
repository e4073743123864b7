using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AlveNix.Mellalio.Core.Networking {
	/// <summary>
	/// Disposable; whoever creates the connection must dispose it to release the socket.
	/// </summary>
	public interface INetworkConnection : IDisposable {
		Stream Connect (bool useSsl);
		Socket Client { get; }

		/// <summary>
		/// Asynchronous Begin/End pairs: each Begin call must be finished by exactly one matching
		/// End call with its IAsyncResult.
		/// </summary>
		IAsyncResult BeginRead (byte[] buffer, int offset, int count, AsyncCallback callback, object state);
		IAsyncResult BeginWrite (byte[] buffer, int offset, int count, AsyncCallback callback, object state);
		int EndRead (IAsyncResult asyncResult);
		void EndWrite (IAsyncResult asyncResult);
		Stream GetStream { get; }
		bool IsConnected ();
		byte[] ReadAvailable ();
		/// <summary>
		/// Returns the number of bytes actually read, which can be less than count.
		/// </summary>
		int Read (byte[] buffer, int offset, int count);
		void ReadBuffer (byte[] buffer, int offset, int count);
		void Write (byte[] bytes);
		/// <summary>
		/// Sends to an explicit address and port rather than the connected peer.
		/// </summary>
		void Write (byte[] bytes, IPAddress hostName, int port);
		void Write (byte[] buffer, int offset, int count);
		void WriteByte (byte buffer);

		Stream Listen ();

		/// <summary>
		/// When UsingProxy is set, ProxyErrorMessage carries the proxy failure text.
		/// </summary>
		bool UsingProxy { get; }

		string ProxyErrorMessage { get; }

		/// <summary>
		/// Asynchronically begin listening for an incoming stream connection
		/// </summary>
		/// <param name="callback">callback to use when a connection is received</param>
		/// <param name="state">state object to pass to the callback when called</param>
		IAsyncResult BeginListen (AsyncCallback callback, object state);

		/// <summary>
		/// Finish a pending BeginListen call
		/// </summary>
		/// <param name="asyncResult">result from the BeginListen call</param>
		/// <returns>a stream representing the connection</returns>
		Stream EndListen (IAsyncResult asyncResult, out IPEndPoint remoteEndPoint);

		IPEndPoint LocalEndPoint ();
	}
}
