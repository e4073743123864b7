using AlveNix.Mellalio.Core.Util;
using System.IO;
using System.Text;

namespace AlveNix.Mellalio.Core.Http
{
	internal class Connection
	{
		private Stream _stream;

    public Connection(Stream stream)
    {
      _stream = stream;
    }

	  private static string MakeResponseHeaders(int statusCode, string extraHeader, int contentLength, bool keepAlive)
	  {
	    StringBuilder sb = new StringBuilder();
	    sb.Append("HTTP/1.1 " + statusCode + " " + "\r\n");     
	    sb.Append("Server: MELLALIO/1.0\r\n");
	    
	    if (contentLength >= 0)
	    {
	      sb.Append("Content-Length: " + contentLength +"\r\n");
	    }

	    if ((extraHeader != null) && (extraHeader != ""))
	    {
	      sb.Append(extraHeader + "\r\n");
	    }

	    if (!keepAlive)
	    {
	      sb.Append("Connection: Close\r\n");
	    }

	    sb.Append("\r\n");

	    return sb.ToString();
	  }

	  private static string MakeRequestHeaders(string verb, string url, string extraHeader, int contentLength, bool keepAlive)
	  {
	    StringBuilder sb = new StringBuilder();
	    sb.Append(verb + " " + url + " HTTP/1.1\r\n");
	    sb.Append("Server: MELLALIO/1.0\r\n");
	    sb.Append("Content-Type: text/xml; charset=utf-8\r\n");

	    if (contentLength >= 0)
	    {
	      sb.Append("Content-Length: " + contentLength + "\r\n");
	    }


      if ((extraHeader != null) && (extraHeader != ""))
      {
        sb.Append(extraHeader + "\r\n");
      }

	    if (!keepAlive)
	    {
	      sb.Append("Connection: Close\r\n");
	    }

	    sb.Append("\r\n");

	    return sb.ToString();
	  }
    
		// Write response from a string
		public void WriteEntireResponseFromString(int statusCode, string extraHeaders, string body)
		{
		  var contentLength = body != null ? Encoding.UTF8.GetByteCount(body) : 0;
		  var responseString = MakeResponseHeaders(statusCode, extraHeaders, contentLength, true);

		  var responseBytes = Encoding.UTF8.GetBytes(responseString + body);
		  _stream.Write(responseBytes, 0, responseBytes.Length);
		}
    
		// Write request from a string
		public void WriteEntireRequestFromString(string extraHeader, string ToUrl, string body)
		{
		  var contentLength = body != null ? Encoding.UTF8.GetByteCount(body) : 0;
		  var contentString = MakeRequestHeaders("POST", ToUrl, extraHeader, contentLength, true);

		  var requestBytes = Encoding.UTF8.GetBytes(contentString + body);
		  _stream.Write(requestBytes, 0, requestBytes.Length);
		}
	}
}
