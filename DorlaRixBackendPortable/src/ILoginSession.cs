/*
 * Contract for a user's login session. It signs in by name and password, may require a one-time
 * password step, and checks permissions by name.
 */
using System.Threading.Tasks;

namespace DorlaRixBackend.Portable
{
    public interface ILoginSession
    {
        Task Login(string userName, string password);
        string Id { get; }
        string ClientId { get; }
        void Logout();
        bool LoggedIn { get; }
        string UserName { get; }
        string FirstName { get; }
        string LastName { get; }
        bool HasPermission(string permissionName);
        bool NeedsOTPPassword { get; }
        Task<bool> OTPAuth(string otp, string userSessionId);
    }
}
