/*
 * Holds one outgoing XML-RPC control message (a method, its arguments or return values, a target
 * device id and a request/response flag) and renders it as text on demand. ToString serializes
 * into a memory stream on every call, as a request or a response, then decodes the bytes as UTF-8.
 */
using System;
using System.Text;
using System.IO;
using AlveNix.Mellalio.Core.XmlRpc;
using DorlaRixBackend.Portable;
using System.Net.Sockets;

namespace AlveNix.Mellalio.Core.Messaging
{
	public class XmlRpcOutgoingControlMessage : IControlMessage
	{
		Guid _deviceId;
		XmlRpcMethod _methodName;
		object[] _messageParamOrRetVal;
		bool _isRequest;

		/// <summary>
		/// Each instance starts with its own new id, which the MessageId setter can replace.
		/// </summary>
		Guid _messageId = Guid.NewGuid ();

		ProtocolType _sendByTransportType = ProtocolType.Tcp;

		/// <summary>
		/// Instatiate a new instance of an Outgoing control message
		/// </summary>
		/// <param name="methodName">Method to call</param>
		/// <param name="messageParamOrRetVal">Paramaters to the method</param>
		/// <param name="deviceId">ID of the device to send to</param>
		internal XmlRpcOutgoingControlMessage(XmlRpcMethod methodName, object[] messageParamOrRetVal, Guid deviceId, bool isRequest)
		{
			_methodName = methodName;
			_messageParamOrRetVal = messageParamOrRetVal;
			_deviceId = deviceId;
			_isRequest = isRequest;
		}

		public ProtocolType SendByTransportType {
			get {
				return _sendByTransportType;
			}
			set {
				_sendByTransportType = value;
			}
		}

		public override string ToString()
		{
			// With null parameters no serializer runs and the text is empty.
			if (_messageParamOrRetVal != null)
			{
                XmlRpcSerializer serializer = new XmlRpcSerializer();
                using (MemoryStream stream = new MemoryStream())
				{
					if (_isRequest)
					{
                        // The request takes the method name from the enum value's ToString.
                        serializer.SerializeRequest(stream, new XmlRpcRequest(_methodName.ToString(), _messageParamOrRetVal));
					}
					else
					{
                        serializer.SerializeResponse(stream, new XmlRpcResponse(_messageParamOrRetVal));
					}
						
					stream.Position = 0;
					// GetBuffer may return an array larger than what was written, so Length limits
					// decoding to the serialized bytes.
					return Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
				}
			}

			return String.Empty;
		}

		public bool IsRequest {
			get {
				return _isRequest;
			}
		}
		public string MethodName {
			get {
				return _methodName.ToString();
			}
		}

		public Guid MessageId {
			get {
				return _messageId;
			}
			set {
				_messageId = value;
			}
		}

		public Guid DeviceId {
			get {
				return _deviceId;
			}
		}
	}
}
