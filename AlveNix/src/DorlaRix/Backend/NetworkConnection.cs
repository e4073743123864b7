using System;
using System.Net.Sockets;
using AlveNix.Mellalio.Core.Networking;
using System.IO;

namespace DorlaRix.Backend
{
	public partial class NetworkConnection : INetworkConnection
	{
	  private Stream stream;

	  public NetworkConnection(Stream networkStream)
	  {
	    stream = networkStream;
	  }

	  public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
	  {
	    return stream.BeginRead(buffer, offset, count, callback, state);
	  }

	  public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
	  {
	    return stream.BeginWrite(buffer, offset, count, callback, state);
	  }

	  public int EndRead(IAsyncResult asyncResult)
	  {
	    return stream.EndRead(asyncResult);
	  }

	  public void EndWrite(IAsyncResult asyncResult)
	  {
	    stream.EndWrite(asyncResult);
	  }

	  public Stream GetStream
	  {
			get { return stream; }
	  }
	}
}
