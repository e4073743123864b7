using System;
using System.Net;
using System.Threading.Tasks;

namespace DorlaRixBackend.Portable
{
    /// <summary>
    /// Connection that can also relay traffic, adding a relay session and key to the base
    /// connection.
    /// </summary>
    public interface IMellalioConnection : ICsConnection
    {
        string RelaySession { get; set; }
        byte[] Key { get; set; }
        /// <summary>
        /// Sends a message and awaits its reply, unlike SendMessageNoWait which returns once sent.
        /// </summary>
        Task<IControlMessage> SendMessageWait(IControlMessage message);
        Task<object> SendMessageWait(object request);
        Task SendMessageNoWait(IControlMessage message);
        int CreateRelayChannel();
        Task AcceptClientForRelaying();
        string ExternalIP { get; }
        string Name { get; set; }
        event EventHandler Disconnected;
        /// <summary>
        /// The device's requests: shell output text, and a ping with its message id to answer.
        /// </summary>
        event Action<string> ShellReceived;
        event Action<Guid> PingReceived;
        string VncTunnelDns { get; set; }
        string VncPassword { get; set; }
        /// <summary>
        /// Logs in to the device with the given session through the tunnel at endPoint.
        /// </summary>
        Task Login(DnsEndPoint endPoint, string session);
    }
}
