namespace DorlaRixBackend.Portable
{
    /// <summary>
    /// Gets a proper host name for a device's operating system, or a default one.
    /// </summary>
    public interface IDeviceHostName
    {
        /// <summary>
        /// Returns a default name when the operating system gives no usable one.
        /// </summary>
        string GetHostName();
    }
}
