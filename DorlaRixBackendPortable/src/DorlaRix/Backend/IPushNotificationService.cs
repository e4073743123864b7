using System.Threading.Tasks;

namespace DorlaRix.Backend
{
    /// <summary>
    /// For those platforms that need to give us back our notification token, they'll implement
    /// this interface and register it in their IoC
    /// </summary>
    public interface IPushNotificationService
    {
        /// <summary>
        /// Called by the platform once token registration ends; ok tells whether token holds a
        /// usable value.
        /// </summary>
        Task ReceiveTokenAsync(bool ok, string token);
    }
}
