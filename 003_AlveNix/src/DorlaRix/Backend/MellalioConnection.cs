using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
	/// <summary>
	/// The connection to a device through the tunnel.
	/// </summary>
	internal class MellalioConnection
	{
		public MellalioConnection (string proxyHost, int proxyPort, string tunnelHost, int tunnelPort, int protocolVersion, ILoginSession loginSession, ISettings settings)
		{
		}

		public IMellalioConnection CreateConnection ()
		{
			throw new System.NotSupportedException ("Device connections are not available yet.");
		}
	}
}
