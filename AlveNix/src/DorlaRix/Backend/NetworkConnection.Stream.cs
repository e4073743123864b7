using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;
using AlveNix.Mellalio.Core.Util;

namespace DorlaRix.Backend
{
	// The rest of INetworkConnection over the stream held. The connection is made before it is
	// wrapped here, so Connect and Listen hand back that stream.
	public partial class NetworkConnection
	{
	  private Socket socket;

	  public Socket Client
	  {
	    get
	    {
	      NetworkStream networkStream = stream as NetworkStream;
	      return networkStream != null ? networkStream.Socket : socket;
	    }
	  }

	  public Stream Connect(bool useSsl)
	  {
	    if (useSsl && !(stream is SslStream))
	    {
	      socket = Client;
	      SslStream sslStream = new SslStream(stream);
	      sslStream.AuthenticateAsClient(((IPEndPoint)Client.RemoteEndPoint).Address.ToString());
	      stream = sslStream;
	    }
	    return stream;
	  }

	  public bool IsConnected()
	  {
	    return Client != null ? Client.Connected : stream.CanRead;
	  }

	  public byte[] ReadAvailable()
	  {
	    return new BuffRead(stream).ReadAvailable();
	  }

	  public int Read(byte[] buffer, int offset, int count)
	  {
	    return stream.Read(buffer, offset, count);
	  }

	  public void ReadBuffer(byte[] buffer, int offset, int count)
	  {
	    new BuffRead(stream).BufferedRead(buffer, offset, count);
	  }

	  public void Write(byte[] bytes)
	  {
	    stream.Write(bytes, 0, bytes.Length);
	  }

	  // A datagram to the given address, apart from the connected stream.
	  public void Write(byte[] bytes, IPAddress hostName, int port)
	  {
	    using (UdpClient udp = new UdpClient(hostName.AddressFamily))
	    {
	      udp.Send(bytes, bytes.Length, new IPEndPoint(hostName, port));
	    }
	  }

	  public void Write(byte[] buffer, int offset, int count)
	  {
	    stream.Write(buffer, offset, count);
	  }

	  public void WriteByte(byte buffer)
	  {
	    stream.WriteByte(buffer);
	  }

	  public Stream Listen()
	  {
	    IPEndPoint remoteEndPoint;
	    return EndListen(BeginListen(null, null), out remoteEndPoint);
	  }

	  public bool UsingProxy
	  {
	    get { return false; }
	  }

	  public string ProxyErrorMessage
	  {
	    get { return null; }
	  }

	  public IAsyncResult BeginListen(AsyncCallback callback, object state)
	  {
	    TaskCompletionSource<Stream> done = new TaskCompletionSource<Stream>(state);
	    done.SetResult(stream);
	    if (callback != null)
	    {
	      callback(done.Task);
	    }
	    return done.Task;
	  }

	  public Stream EndListen(IAsyncResult asyncResult, out IPEndPoint remoteEndPoint)
	  {
	    remoteEndPoint = Client != null ? (IPEndPoint)Client.RemoteEndPoint : null;
	    return ((Task<Stream>)asyncResult).Result;
	  }

	  public IPEndPoint LocalEndPoint()
	  {
	    return Client != null ? (IPEndPoint)Client.LocalEndPoint : null;
	  }

	  public void Dispose()
	  {
	    stream.Dispose();
	  }
	}
}
