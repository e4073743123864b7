using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using AlveNix.Mellalio.Core.Util;

namespace AlveNix.Mellalio.Core.Http
{
  internal class HttpHandler
  {
    private bool _isRequest;
    private string _contentLengthHeader;
    private Dictionary<string, string> _unknownRequestHeaders;
		private string _content;
		private int _statusCode;

    public HttpHandler()
    {
    }

    public void Process(Stream stream)
    {
      bool? isRequest = null;

      _contentLengthHeader = null;
      _content = null;

      _unknownRequestHeaders = new Dictionary<string, string>();

      int newByte;

      var inputStream = new MemoryStream();

      while ((newByte = stream.ReadByte()) != -1)
      {
        inputStream.WriteByte((Byte) newByte);

        var byteParser = new ByteParser(inputStream.GetBuffer());

        ByteString line = byteParser.ReadLine();

				if (line != null)
				{
				  if (line.IsEmpty)
				  {
						break;
				  }

					var headerLine = line.ToString();

					if (isRequest == null)
					{
						isRequest = !headerLine.StartsWith("HTTP/");
						if (!isRequest.Value)
						{
							_statusCode = int.Parse(headerLine.Substring(9, 3));
						}
					}
					var dividerIndex = headerLine.IndexOf(':');
					if (dividerIndex >= 0)
					{
						var header = headerLine.Substring(0, dividerIndex).Trim();
						var content = headerLine.Substring(dividerIndex + 1).Trim();
            if (string.Compare(header, "Content-Length", StringComparison.OrdinalIgnoreCase) == 0)
            {
              _contentLengthHeader = content;
            }
            else
            {
						  _unknownRequestHeaders.Add(header, content);
            }
					}

				  inputStream.Dispose();
          inputStream = new MemoryStream();
				}
      }

      if (string.IsNullOrEmpty(_contentLengthHeader))
      {
        throw new ApplicationException("HTTP cannot get content length header");
      }

      var contentLength = int.Parse(_contentLengthHeader);
      if (contentLength > 0)
      {
        var content = new Byte[contentLength];
        new BuffRead(stream).BufferedRead(content, 0, contentLength);
        _content = Encoding.UTF8.GetString(content);
      }

      _isRequest = isRequest.Value;
    }

    public bool IsRequest
    {
      get { return _isRequest; }
    }

    public int StatusCode
    {
      get
      {
        if (IsRequest) { throw new ApplicationException("No status code for a Http request"); }
        return _statusCode;
      }
    }

    public string Content
    {
      get { return _content; }
    }

    public Dictionary<string, string> UnknownRequestHeaders
    {
      get { return _unknownRequestHeaders; }
    }
  }
}
