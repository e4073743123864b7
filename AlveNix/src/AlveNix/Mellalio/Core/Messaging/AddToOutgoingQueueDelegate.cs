namespace AlveNix.Mellalio.Core.Messaging {
	/// <summary>
	/// Hands an outgoing XML-RPC control message to a queue instead of sending it inline.
	/// </summary>
	internal delegate void AddToOutgoingQueueDelegate (XmlRpcOutgoingControlMessage message);
}
