/*
 * Contract for a connection that connects, optionally to a given host, pumps incoming messages,
 * and reports connecting, connected and error state.
 */
using System.Threading.Tasks;

namespace DorlaRixBackend.Portable
{
    public interface ICsConnection
    {
        Task Connect();
        Task Connect(string host);
        Task PumpMessages();
        void Disconnect();
        bool IsConnecting { get; }
        bool IsConnected { get; }
        string Error { get; set; }
        string Session { get; }
        string WSAddress { get; }
    }
}
