/*
 * Wraps an incoming XML-RPC control message in EventArgs so it can travel as event data.
 */
using System;

using AlveNix.Mellalio.Core.Messaging;

namespace DorlaRix.Backend
{
	internal class MessageHandlerArgs : EventArgs
	{
		public XmlRpcIncomingControlMessage Message;

		public MessageHandlerArgs (XmlRpcIncomingControlMessage message)
		{
			Message = message;
		}
	}
}
