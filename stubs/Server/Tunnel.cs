// Stand-in for the far side's secure tunnel to remote devices: TLS on 127.0.0.1; a console logs in (XML-RPC over HTTP/1.1)
// with the session getTunnel gave, its console session and the ARC4 key, and then talks over a DeviceChannel to the
// stand-in device of that tunnel (one per online device of the data). Option --tunnel-cert self-signed makes the tunnel
// show a certificate made at start that no trusted CA signed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.XmlRpc;
using DorlaRix.Backend.Net;

[assembly: InternalsVisibleTo("AlveNix.Tests")]

namespace Server
{
    internal sealed class SecureTunnel : LoopbackListener
    {
        private readonly X509Certificate2 certificate;
        private readonly ServerState state;

        public SecureTunnel(int port, X509Certificate2 certificate, ServerState state)
            : base(port)
        {
            this.certificate = certificate ?? SelfSigned();
            this.state = state;
            lock (state)
            {
                Devices = state.AllDevices().Where(d => !string.IsNullOrEmpty(d.sessionId)).ToDictionary(d => Guid.Parse(d.sessionId), d => new StandInDevice(d));
            }

            AcceptClients();
        }

        /// <summary>The stand-in device of each online device, by its session.</summary>
        public Dictionary<Guid, StandInDevice> Devices { get; }

        private static X509Certificate2 SelfSigned()
        {
            using (ECDsa key = ECDsa.Create())
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            }
        }

        protected override void Serve(TcpClient client)
        {
            try
            {
                var ssl = new SslStream(client.GetStream());
                ssl.AuthenticateAsServer(certificate);
                var login = XmlRpcMessage.Deserialize(ssl) as XmlRpcRequest;
                var args = login == null ? null : login.args.FirstOrDefault() as Hashtable;
                string session = args?[Mellalio2SlaveProtocol.KEY_SESSION] as string;
                string console = args?[Mellalio2SlaveProtocol.KEY_CONSOLE_SESSION] as string;
                Console.WriteLine("tunnel login session={0} console={1} vnc={2}", session, console, args?[Mellalio2SlaveProtocol.KEY_VNC_ADDRESS]);
                StandInDevice device = null;
                lock (state)
                {
                    Tunnel tunnel = state.tunnels.FirstOrDefault(t => t.sessionId == session);
                    if (login?.method != Mellalio2SlaveProtocol.METHOD_LOGIN || tunnel == null || !state.sessions.Contains(console, StringComparer.OrdinalIgnoreCase)
                        || !Devices.TryGetValue(tunnel.deviceSessionId, out device))
                    {
                        new XmlRpcMessage(XmlRpcResponse.FromFault(2, "unknown tunnel session")).Serialize(ssl);
                        client.Dispose();
                        return;
                    }
                }

                var channel = new DeviceChannel(ssl, (byte[])args[Mellalio2SlaveProtocol.KEY_KEY]);
                device.Attach(channel);
                new XmlRpcMessage(new XmlRpcResponse(new XmlRpcStruct
                {
                    { Mellalio2SlaveProtocol.KEY_SESSION, device.Session.ToString() },
                    { Mellalio2SlaveProtocol.KEY_EXTERNAL_IP, ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString() },
                })).Serialize(ssl);
            }
            catch (Exception ex)
            {
                Console.WriteLine("tunnel closed: " + ex.Message);
                client.Dispose();
            }
        }
    }
}
