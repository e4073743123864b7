using System;

namespace DorlaRixBackend.Portable
{
    public interface IDeviceUidCreator
    {
        /// <summary>
        /// Builds a device identifier tied to the given profile.
        /// </summary>
        string Generate(Guid profileUid);
    }
}
