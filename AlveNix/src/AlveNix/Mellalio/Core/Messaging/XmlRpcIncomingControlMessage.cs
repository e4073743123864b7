using System.IO;
using DorlaRixBackend.Portable;
using AlveNix.Mellalio.Core.XmlRpc;
using System;

namespace AlveNix.Mellalio.Core.Messaging
{
  internal class XmlRpcIncomingControlMessage : IControlMessage
  {
		private XmlRpcResponse _response;
		private XmlRpcRequest _request;
    private Guid _messageId;
    private Guid _deviceId;
    private bool _isRequest;
    private int _statusCode;
    private bool _isHttpOnly = true;

		public XmlRpcIncomingControlMessage(string xmlRpcString, Guid messageId, Guid deviceId, bool isRequest)
		{
		  if (!string.IsNullOrEmpty(xmlRpcString))
		  {
				if (isRequest)
				{
					_request = new XmlRpcSerializer().DeserializeRequest(new StringReader(xmlRpcString), null);
				}
				else
				{
					_response = new XmlRpcSerializer().DeserializeResponse(new StringReader(xmlRpcString), null);
				}
        _isHttpOnly = false;
		  }
			_isRequest = isRequest;
		  _messageId = messageId;
		  _deviceId = deviceId;
		}

    private void CheckHttpOnly()
    {
      if (_isHttpOnly)
      {
        throw new ApplicationException("No XmlRpc - Http message only");
      }
    }
    
		public bool IsRequest
		{
			get { return _isRequest; }
		}

    public XmlRpcResponse GetResponse
		{
			get
			{
        CheckHttpOnly();
				if (_isRequest)
				{
					throw new ApplicationException("XmlRpcIncomingControlMessage is a request");
				}
				return _response;
			}
		}

    public XmlRpcRequest GetRequest
		{
			get
			{
        CheckHttpOnly();
				if (!_isRequest)
				{
					throw new ApplicationException("XmlRpcIncomingControlMessage is a response");
				}
				return _request;
			}
		}
    
		public override string ToString()
		{
			return _isRequest ? _request.ToString() : _response.ToString();
		}
    
		public Guid MessageId
		{
		  get { return _messageId; }
		}
    
		public Guid DeviceId
		{
		  get { return _deviceId; }
		}

    public bool HttpOnly
    {
      get { return _isHttpOnly; }
    }

    public int HttpStatusCode
    {
      get { return _statusCode; }
      set { _statusCode = value; }
    }
  }
}
