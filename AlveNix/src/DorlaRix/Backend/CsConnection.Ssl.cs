using System.IO;
using System.Net.Security;
using DorlaRix.Backend.Net;
using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
	internal abstract partial class CsConnection : ICsConnection
	{
		/// <summary>
		/// Wraps the open stream in TLS for the host connected to, checked by
		/// CertificateValidationCallback.
		/// </summary>
		protected Stream SSLStream ()
		{
			var sslStream = new SslStream (stream, false, CertificateValidationCallback);
			sslStream.AuthenticateAsClient (host);
			return sslStream;
		}

		/// <summary>
		/// The host Connect () goes to.
		/// </summary>
		protected string Host {
			get { return host; }
			set { host = value; }
		}

		protected IDeviceHostName HostName {
			get { return hostName; }
		}

		/// <summary>
		/// The session the login handshake gave, null before it.
		/// </summary>
		public string Session {
			get { return responseStruct == null ? null : responseStruct [Mellalio2SlaveProtocol.KEY_SESSION] as string; }
		}

		public string WSAddress {
			get { return responseStruct == null ? null : responseStruct [Mellalio2SlaveProtocol.KEY_WSADDRESS] as string; }
		}
	}
}
