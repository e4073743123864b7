using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AlveNix.Mellalio.Core.Http;
using AlveNix.Mellalio.Core.Agent;
using Serilog;
using AlveNix.Mellalio.Core.XmlRpc;
using System.Threading.Tasks;
using DorlaRixBackend.Portable;
using AlveNix.Mellalio.Core.Communications;

namespace DorlaRix.Backend
{
    /// <summary>
    /// Moves relay traffic both ways. RelayIn takes inbound blocks, and RelayOut carries outbound
    /// bytes to await. WaitForClientConnection completes once a client has connected.
    /// </summary>
    public interface IRelayManager
    {
        void RelayIn(MemBlock data);
        event Func<byte[], Task> RelayOut;
        int Start();
        Task WaitForClientConnection();
    }
}
