// Stand-in for the far side's control channel: TLS on 127.0.0.1, one XML-RPC document per HTTP/1.1 message
// (startlogin, login checked against the enrolled accounts, audit), logging what it receives.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.XmlRpc;
using DorlaRix.Backend.Net;

namespace Server
{
    internal sealed class ControlChannel : LoopbackListener
    {
        private readonly X509Certificate2 certificate;
        private readonly ServerState state;
        private readonly Func<string> webServiceAddress;

        public ControlChannel(int port, X509Certificate2 certificate, ServerState state, Func<string> webServiceAddress)
            : base(port)
        {
            this.certificate = certificate;
            this.state = state;
            this.webServiceAddress = webServiceAddress;
            AcceptClients();
        }

        protected override void Serve(TcpClient client)
        {
            string session = null;
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(certificate);
                    while (true)
                    {
                        var request = XmlRpcMessage.Deserialize(ssl) as XmlRpcRequest;
                        new XmlRpcMessage(Handle(request, ref session)).Serialize(ssl);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("cc closed: " + ex.Message);
            }
        }

        private XmlRpcResponse Handle(XmlRpcRequest request, ref string session)
        {
            var args = request == null ? null : request.args.FirstOrDefault() as Hashtable;
            switch (request == null ? null : request.method)
            {
                case Mellalio2SlaveProtocol.METHOD_STARTLOGIN:
                    Console.WriteLine("cc startlogin");
                    return new XmlRpcResponse(new XmlRpcStruct { { "status", "ok" } });
                case Mellalio2SlaveProtocol.METHOD_LOGIN:
                    var account = args == null ? null : args[Mellalio2SlaveProtocol.KEY_CUSTOMER_PWORD] as string;
                    Console.WriteLine("cc login account={0} device={1} agent={2}", account, args?[Mellalio2SlaveProtocol.KEY_DEVICE_UID], args?[Mellalio2SlaveProtocol.KEY_USERAGENT]);
                    lock (state)
                    {
                        if (!state.accounts.Contains(account))
                        {
                            return XmlRpcResponse.FromFault(2, "unknown account");
                        }

                        session = Guid.NewGuid().ToString();
                        state.logins.Add(args);
                    }

                    return new XmlRpcResponse(new XmlRpcStruct
                    {
                        { Mellalio2SlaveProtocol.KEY_SESSION, session },
                        { Mellalio2SlaveProtocol.KEY_WSADDRESS, webServiceAddress() },
                    });
                case Mellalio2SlaveProtocol.METHOD_AUDIT:
                    if (session == null || args == null)
                    {
                        return XmlRpcResponse.FromFault(3, "not logged in");
                    }

                    Console.WriteLine("cc audit device={0} os={1} {2} model={3}", args[Mellalio2SlaveProtocol.KEY_DEVICE_UID], args["osname"], args["osversion"], args["model"]);
                    lock (state)
                    {
                        state.audits.Add(args);
                    }

                    return new XmlRpcResponse("OK");
                default:
                    Console.WriteLine("cc unknown request " + (request == null ? "(not a request)" : request.method));
                    return XmlRpcResponse.FromFault(1, "unknown method");
            }
        }
    }
}
