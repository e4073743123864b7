using System;
using Serilog;
using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
    internal interface ICsMessageHandler
    {
        /// <summary>
        /// Handlers report results through OnMessage rather than a return value.
        /// </summary>
        void HandleMessage(IControlMessage message);

        event EventHandler<MessageHandlerArgs> OnMessage;
    }
}
