using Serilog;
using DorlaRixBackend.Portable;

namespace DorlaRix.Backend
{
    internal interface ICsMessageHandlerFactory
    {
        /// <summary>
        /// Builds one handler bound to the given connection.
        /// </summary>
        ICsMessageHandler Create(ICsConnection connection);
    }
}
