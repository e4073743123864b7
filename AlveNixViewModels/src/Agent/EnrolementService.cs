/*
 * Turns enrolment data into stored settings. Enrole can first check the signature through
 * VerifySignature, using the built-in RSA key from GetPublicKey. It then parses the remaining
 * JSON, copies its fields into ISettings, derives the device UID, splits the control-channel
 * address and saves. Last, it raises PropertyChanged for IsEnroled, which view models watch so
 * they can refresh or close.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace AlveNix.ViewModels.Agent
{
    using System.ComponentModel;
    using System.IO;
    using System.Security.Cryptography;
    using DorlaRixBackend.Portable;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class EnrolementService : IEnrolementService
    {
        private ISettings settings;

        private IDeviceUidCreator uidCreator;
            
        /// <summary>
        /// Hex strings that HexToByteArray turns into the RSA exponent and modulus bytes.
        /// </summary>
        private const string PUBLICKEY = "010001";

        private const string MODULUS = "ad3c6444f5efa854cbd91656f5616f5a84cb4b447d42045c997c032675b97e0477f4d309411f4481cb84aaa2269fce40d36fa1955b1d0122ca5e5c1387128aa4f309962bcbe39ffc027febb3164054ccc2eda7c8c28c96c26815a42f11598f8bf40d600e44d4394e600c883518dd28532dc460d6e80ad118a98cc8283119d75d1ee49741022f4d3739a8491a1f4ff58ce92e4c345a1e338238473fcbf5df688e04b250f2343e5f2667ec91d9fcb2532b63d0b27d150cdddf1b5515d64ab56ddcd2a77b66b0c9c2f2c9e48241fd71efcce810ecbc886d0b9b36cb5802d414517ee76f9ef08d922ebb1e82dceae48dfda0f995642cc55af4ffb46f8eea30de0a6f";

        public EnrolementService(ISettings settings, IDeviceUidCreator uidCreator)
        {
            this.settings = settings;
            this.uidCreator = uidCreator;
        }

        /// <summary>
        /// Splits the text at the first colon and trims both parts, so "ab : 8443" gives "ab" and
        /// 8443. With no colon, IndexOf returns -1 and Substring throws. A non-numeric port makes
        /// int.Parse throw.
        /// </summary>
        private void Parse(string hostPort, out string ip, out int port)
        {
            int index = hostPort.IndexOf(':');
            ip = hostPort.Substring(0, index).Trim();
            port = int.Parse(hostPort.Substring(index + 1).Trim());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private int GetHexVal(char hex)
        {
            int val = (int)hex;

            // Subtracts 48 from '0'-'9' (48-57) and 87 from lowercase 'a'-'f', so 'a' (97) becomes
            // 10. Any other character gives a value outside 0-15.
            return val - (val < 58 ? 48 : 87);
        }

        private byte[] HexToByteArray(string hex)
        {
            // Each pair of digits makes one byte, high digit first: "1f" gives 1*16+15 = 31. The
            // shift drops a trailing odd digit.
            byte[] returnVal = new byte[hex.Length >> 1];
            for (int i = 0; i < (hex.Length >> 1); i++)
            {
                returnVal[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }
            return returnVal;
        }

        private RSAParameters GetPublicKey()
        {
            RSAParameters publicKey = new RSAParameters();
            publicKey.Exponent = this.HexToByteArray(EnrolementService.PUBLICKEY);
            publicKey.Modulus = this.HexToByteArray(EnrolementService.MODULUS);
            return publicKey;
        }

        /// <summary>
        /// Expects the Base64 signature on the first line and the signed text after it. The RSA
        /// check runs over the UTF-8 bytes of that text, with MD5 as the hash.
        /// </summary>
        public bool VerifySignature(string signedContents, out string unsignedContents, RSAParameters rsaParameters)
        {
            try
            {
                string signature;
                using (StringReader stringReader = new StringReader(signedContents))
                {
                    signature = stringReader.ReadLine();
                    unsignedContents = stringReader.ReadToEnd();
                }
                RSACryptoServiceProvider rsaPublicKey = new RSACryptoServiceProvider();
                rsaPublicKey.ImportParameters(rsaParameters);
                return rsaPublicKey.VerifyData(new System.Text.UTF8Encoding().GetBytes(unsignedContents), new MD5CryptoServiceProvider(), Convert.FromBase64String(signature));
            }
            catch
            {
                // Any exception, such as from bad Base64 or null input, becomes this message. A
                // signature that does not match returns false instead of throwing.
                throw new ApplicationException("The enrolment data could not be read.");
            }
        }

        public async Task Enrole(string json, bool isSigned)
        {
            // On success json is overwritten with the text after the signature line, so only the
            // payload is parsed.
            if (isSigned && !this.VerifySignature(json, out json, this.GetPublicKey()))
            {
                throw new ApplicationException("The enrolment data cannot be trusted.");
            }

            JObject enrolement;
            try
            {
                enrolement = JObject.Parse(json);
            }
            catch (Exception)
            {
                throw new ApplicationException("The enrolment data is not valid.");
            }

            this.settings.AccountName = (string)enrolement["account.name"];
            this.settings.AccountUID = (string)enrolement["account.uid"];

            this.settings.ProfileName = (string)enrolement["profile.name"];
            this.settings.ProfileUID = (string)enrolement["profile.uid"];
            this.settings.WebServiceDNS = (string)enrolement["ws.address"];
            this.settings.MdmURL = (string)enrolement["mdm.url"];

            // new Guid throws when ProfileUID is missing or not a GUID. By then the fields above
            // are already set, but Save has not run.
            this.settings.DeviceUID = this.uidCreator.Generate(new Guid(this.settings.ProfileUID));

            var cc = (string)enrolement["cc.address"];
            if (!string.IsNullOrEmpty(cc))
            {
                int port;

                // cc is replaced by its host part. When cc is empty, Port keeps its earlier value
                // and ControlChannelDNS gets the empty or null value.
                this.Parse(cc, out cc, out port);
                this.settings.Port = port;
            }

            this.settings.ControlChannelDNS = cc;

            await this.settings.Save();

            // Raised only after Save, so subscribers read the stored values.
            var changed = this.PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs("IsEnroled"));
            }
        }

        public bool IsEnroled
        {
            get { return this.settings.Valid; }
        }

    }
}
