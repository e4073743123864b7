/*
 * Abstract base for a TCP connection that logs in over an XML-RPC protocol and then hands the
 * stream to a subclass for message traffic. Connect opens a socket to the stored host on
 * settings.Port, optionally wraps it in SSL, and performs a start-login exchange and then a login
 * exchange, with the subclass adding fields in BeforeLogin and parsing the reply in ReadHandshake.
 * PumpMessages requires a completed Connect, runs BeginComms on a background task and then calls
 * Disconnect on the caller's synchronization context. Connection failures store their message in
 * Error, reset the flags and rethrow.
 */
using AlveNix.Mellalio.Core.Communications;
using AlveNix.Mellalio.Core.XmlRpc;
using AlveNix.Mellalio.Portable.SystemExtensions;
using DorlaRix.Backend.Net;
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;
using DorlaRixBackend.Portable;
using AlveNix.Mellalio.Core.XmlRpc.Exceptions;

namespace DorlaRix.Backend
{
	internal abstract partial class CsConnection :MvxMainThreadDispatchingObject
	{
		TcpClient client;
		/// <summary>
		/// Starts as the raw network stream and is replaced by the SSL wrapper when UseSSL is true;
		/// subclasses read and write through this field.
		/// </summary>
		protected Stream stream;
		/// <summary>
		/// Holds the return struct of the login reply so ReadHandshake and later code can read
		/// server-supplied values.
		/// </summary>
		protected XmlRpcStruct responseStruct;
		private string host;
		private string pushToken;
		private IDeviceHostName hostName;
		protected readonly ISettings settings;
	
		protected CsConnection (IDeviceHostName hostName, ISettings settings)
		{
			this.hostName = hostName;
			this.settings = settings;
		}

		bool connecting;
		public virtual bool IsConnecting {
			get { return connecting; }
			private set {
				connecting = value;
			}
		}

		bool connected;
		public virtual bool IsConnected {
			get { return connected; }
			private set {
				connected = value;
			}
		}
	
		/// <summary>
		/// Records the host so the parameterless overload can reconnect later to the same server.
		/// </summary>
		public Task Connect (string remoteHost)
		{
			host = remoteHost;
			return Connect ();
		}

		protected abstract CommsTypeEnum CommsType {
			get;
		}
		protected abstract bool UseSSL {
			get;
		}

		public virtual async Task Connect()
		{
			try {
				IsConnecting = true;
				IsConnected = false;

				client = new TcpClient(host,settings.Port);
				client.NoDelay = true;
				// ReceiveTimeout is in milliseconds; a blocking read that waits longer than five
				// times Constants.MINUTE fails.
				client.ReceiveTimeout = Constants.MINUTE * 5; 
				stream = client.GetStream();

				if (UseSSL) {
					stream = SSLStream();
				}

				XmlRpcStruct startLoginStruct = new XmlRpcStruct();
				startLoginStruct.Add(Mellalio2SlaveProtocol.KEY_SERVICE_COMM_TYPE, (int)this.CommsType);
				uint deviceId;
				// If DeviceUID is missing or not a valid uint, TryParse leaves deviceId at 0 and
				// that value is sent.
				uint.TryParse(settings.DeviceUID, out deviceId);
				startLoginStruct.Add(Mellalio2SlaveProtocol.KEY_DEVICE_TERMINAL_ID, deviceId);
				XmlRpcMessage.BuildStartLoginMessage(true).Serialize(stream);
				// Requests and replies are exchanged synchronously on the same stream; a reply
				// that is not an XmlRpcResponse becomes null and aborts the connect.
				XmlRpcResponse startLoginResponse = XmlRpcMessage.Deserialize(stream) as XmlRpcResponse;
				if(startLoginResponse == null)
					throw new Exception("No response received");

				XmlRpcStruct loginStruct = new XmlRpcStruct();
				loginStruct.Add(Mellalio2SlaveProtocol.KEY_CUSTOMER_PWORD,settings.AccountUID);
				loginStruct.Add(Mellalio2SlaveProtocol.KEY_USERAGENT,settings.UserAgent);

				BeforeLogin(loginStruct);
				var msg = XmlRpcMessage.BuildLoginMessage(loginStruct);
				msg.Serialize(stream);
				var response = XmlRpcMessage.Deserialize(stream) as XmlRpcResponse;
				if(response == null)
					throw new Exception("No response received");

				if(response.IsFault) {
					// A fault is raised as XmlRpcBadLoginException so callers can tell rejected
					// credentials apart from transport errors.
					throw new XmlRpcBadLoginException("login failed:" + response.Fault.faultString);
				}

				// Throws InvalidCastException if the return value is not a struct, which the catch
				// below handles like any other failure.
				responseStruct = (XmlRpcStruct)response.retVal;

				ReadHandshake();

				IsConnected = true;
				IsConnecting = false;
			}
			catch(Exception ex) {
				this.Error = ex.Message;
				client = null;
				IsConnecting = false;
				IsConnected = false;

				// Rethrowing with a bare throw keeps the original stack trace after the state is
				// reset.
				throw;
			}
		}

		public Task PumpMessages ()
		{
			if (!IsConnected) {
				throw new Exception ("Not yet connected!");
			}

			// The continuation runs whether BeginComms returns or throws.
			// FromCurrentSynchronizationContext throws if the calling thread has no context, so
			// this must be called from a thread that has one, such as the UI thread.
			return Task.Factory.StartNew (() => {
				BeginComms ();
			}).ContinueWith (t => {
				Disconnect ();
			}, TaskScheduler.FromCurrentSynchronizationContext ());
		}
		
		public virtual void Disconnect ()
		{

			MvxTrace.Trace("Client disconnecting!");
			if (client != null)
				client.Close ();

			client = null;

			IsConnected = false;
		}

		public string Error {get;set;}

		protected int Available {
			// Reads the client directly, so it works only while connected; client is null after
			// Disconnect or a failed Connect.
			get {return client.Available;}
		}


		protected abstract void BeforeLogin(XmlRpcStruct loginStruct);
		protected abstract void ReadHandshake();
		protected abstract void BeginComms();

		private static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Accepts a server certificate only when SSL reports no policy errors at all.
			return sslPolicyErrors == SslPolicyErrors.None;
		}
	}
}
