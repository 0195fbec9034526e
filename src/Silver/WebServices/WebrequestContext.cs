using Silver.Security.Interfaces;

namespace Silver.WebServices
{
    /// <summary>
    /// Identifies the calling application instance to the web service; the client sends it with
    /// each request.
    /// </summary>
    public class WebrequestContext
    {
        public WebrequestContext(string instanceNumber, string instanceKey)
        {
            InstanceNumber = instanceNumber;
            InstanceKey = instanceKey;
        }

        public string InstanceNumber { get; set; }

        public string InstanceKey { get; set; }

        /// <summary>
        /// Encrypts both values in place; the service decrypts them with the same key.
        /// </summary>
        public void Encrypt(IEncryptor encryptor)
        {
            InstanceNumber = encryptor.Encrypt(InstanceNumber);
            InstanceKey = encryptor.Encrypt(InstanceKey);
        }
    }
}
