using System.Security.Cryptography;
using System.Text;
using Silver.Security.Interfaces;

namespace Silver.Security
{
    /// <summary>
    /// Encrypts text with AES-GCM under a key derived from a text key. The result is base64 of
    /// nonce, tag and cipher text, so each encryption of the same text differs.
    /// </summary>
    public class Encryptor : IEncryptor
    {
        internal const int NonceSize = 12;
        internal const int TagSize = 16;

        private readonly byte[] key;

        public Encryptor(string key)
        {
            this.key = DeriveKey(key);
        }

        /// <summary>
        /// A null text is encrypted as the empty text.
        /// </summary>
        public string Encrypt(string plainText)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText ?? "");
            byte[] data = new byte[NonceSize + TagSize + plain.Length];
            RandomNumberGenerator.Fill(data.AsSpan(0, NonceSize));
            using (AesGcm aes = new AesGcm(key, TagSize))
                aes.Encrypt(data.AsSpan(0, NonceSize), plain, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));
            return Convert.ToBase64String(data);
        }

        internal static byte[] DeriveKey(string key)
        {
            ArgumentNullException.ThrowIfNull(key);
            return SHA256.HashData(Encoding.UTF8.GetBytes(key));
        }
    }

    /// <summary>
    /// Decrypts what an <see cref="Encryptor"/> with the same key made. Text that is not base64
    /// throws FormatException; a wrong key or altered text throws CryptographicException.
    /// </summary>
    public class Decryptor : IDecryptor
    {
        private readonly byte[] key;

        public Decryptor(string key)
        {
            this.key = Encryptor.DeriveKey(key);
        }

        public string Decrypt(string encryptedText)
        {
            ArgumentNullException.ThrowIfNull(encryptedText);
            byte[] data = Convert.FromBase64String(encryptedText);
            int header = Encryptor.NonceSize + Encryptor.TagSize;
            if (data.Length < header)
                throw new CryptographicException("The encrypted text is too short.");
            byte[] plain = new byte[data.Length - header];
            using (AesGcm aes = new AesGcm(key, Encryptor.TagSize))
                aes.Decrypt(data.AsSpan(0, Encryptor.NonceSize), data.AsSpan(header), data.AsSpan(Encryptor.NonceSize, Encryptor.TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
