/*
 * Contract for control messages identified by a message Guid and a device Guid.
 */
using System;

namespace DorlaRixBackend.Portable
{
    public interface IControlMessage
    {
        Guid MessageId { get; }
        Guid DeviceId { get; }
    }
}
