/*
 * Describes a quick job component: its name, description, id, raw icon bytes and its input
 * variables.
 */
using System.Collections.Generic;

namespace DorlaRixBackend.Portable
{
    public interface ISoftwareJobComponent
    {
        string ComponentName { get; }
        string Description { get; }
        string Id { get; }
        byte[] Icon { get; }
        IEnumerable<ISoftwareJobComponentVariable> InputVariables { get; }
    }
}
