namespace AlveNix.Mellalio.Core.XmlRpc.Exceptions
{
	// The server refused the login.
	internal class XmlRpcBadLoginException : XmlRpcException
	{
		public XmlRpcBadLoginException(string msg)
			: base(msg) {
		}
	}
}
