/*
 * Contract for a component that runs an audit asynchronously.
 */
using System.Threading.Tasks;

namespace DorlaRixBackend.Portable
{
    public interface IAudit
    {
        Task ExecuteAudit();
    }
}
