using System.IO;
using System.Text;
using AlveNix.Mellalio.Core.Http;
using AlveNix.Mellalio.Core.XmlRpc;

namespace DorlaRix.Backend.Net
{
	/// <summary>
	/// One XML-RPC request or response of the control channel, travelling as one HTTP/1.1 message.
	/// </summary>
	internal class XmlRpcMessage
	{
		private readonly XmlRpcRequest request;
		private readonly XmlRpcResponse response;

		public XmlRpcMessage (XmlRpcRequest request)
		{
			this.request = request;
		}

		public XmlRpcMessage (XmlRpcResponse response)
		{
			this.response = response;
		}

		public static XmlRpcMessage BuildStartLoginMessage (bool keepAlive)
		{
			return new XmlRpcMessage (new XmlRpcRequest (Mellalio2SlaveProtocol.METHOD_STARTLOGIN, new object[] { keepAlive }));
		}

		public static XmlRpcMessage BuildLoginMessage (XmlRpcStruct loginStruct)
		{
			return new XmlRpcMessage (new XmlRpcRequest (Mellalio2SlaveProtocol.METHOD_LOGIN, new object[] { loginStruct }));
		}

		public void Serialize (Stream stream)
		{
			var serializer = new XmlRpcSerializer ();
			using (var body = new MemoryStream ()) {
				if (request != null) {
					serializer.SerializeRequest (body, request);
				} else {
					serializer.SerializeResponse (body, response);
				}
				var xml = Encoding.UTF8.GetString (body.GetBuffer (), 0, (int)body.Length);
				var connection = new Connection (stream);
				if (request != null) {
					connection.WriteEntireRequestFromString (null, "/RPC2", xml);
				} else {
					connection.WriteEntireResponseFromString (200, null, xml);
				}
			}
			stream.Flush ();
		}

		/// <summary>
		/// Reads the next message: an XmlRpcRequest or an XmlRpcResponse.
		/// </summary>
		public static object Deserialize (Stream stream)
		{
			var handler = new HttpHandler ();
			handler.Process (stream);
			var reader = new StringReader (handler.Content ?? string.Empty);
			if (handler.IsRequest) {
				return new XmlRpcSerializer ().DeserializeRequest (reader, null);
			}
			return new XmlRpcSerializer ().DeserializeResponse (reader, null);
		}
	}
}
