/*
 * Enrolment contract. Extending INotifyPropertyChanged lets view models WeakSubscribe to learn
 * when an enrolment has finished.
 */
using System.Threading.Tasks;

namespace AlveNix.ViewModels.Agent
{
    using System.ComponentModel;
    using System.Security.Cryptography;

    public interface IEnrolementService : INotifyPropertyChanged
    {
        bool VerifySignature(string signedContents, out string unsignedContents, RSAParameters rsa);

        Task Enrole(string json, bool checkSignature);

        bool IsEnroled { get; }
    }
}
