/*
 * A profile is a named, identified collection that enumerates its devices.
 */
using System.Collections.Generic;

namespace DorlaRixBackend.Portable
{
    public interface IProfile : IEnumerable<IDevice>
    {
        string Id { get; }
        string Name { get; }
    }
}
