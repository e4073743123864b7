// Stand-in server plumbing: a TCP listener on 127.0.0.1 that serves each client on a task of its own.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Server
{
    internal abstract class LoopbackListener : IDisposable
    {
        private readonly TcpListener listener;

        protected LoopbackListener(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        protected abstract void Serve(TcpClient client);

        // Called once the subclass is ready to serve.
        protected void AcceptClients()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
