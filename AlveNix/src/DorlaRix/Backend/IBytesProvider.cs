namespace DorlaRix.Backend
{
    /// <summary>
    /// Turns a value of type T into its byte form for sending.
    /// </summary>
    public interface IBytesProvider<T>
    {
        byte[] GetBytes(T value);
    }
}
