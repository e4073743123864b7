/*
 * Exposes the underlying platform handle as an untyped object for callers to cast.
 */
namespace DorlaRixBackend.Portable
{
    public interface IDatabaseConnection
    {
        object NativeHandle { get; }
    }
}
