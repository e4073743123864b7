using System.Collections;

namespace AlveNix.Mellalio.Core.XmlRpc
{
	// An XML-RPC struct: member names mapped to values.
	internal class XmlRpcStruct : Hashtable
	{
	}
}
