using System.Security.Cryptography;
using System.Text;

namespace Silver.Security
{
    /// <summary>
    /// Hashing and text encryption shared by passwords, consumer tokens, privileged-action keys
    /// and the keys of encrypted values.
    /// </summary>
    public static class SecurityUtils
    {
        private const string PasswordCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789!#$%*+-=?@";
        private const int PasswordLength = 12;

        /// <summary>
        /// One-way hash: SHA-256 of the UTF-8 text as 64 upper-case hex characters, so one input
        /// gives the same text on every run and machine.
        /// </summary>
        public static string HashCode(string text)
        {
            ArgumentNullException.ThrowIfNull(text);
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// A key made by hashing the seed's text the given number of times; with none the seed's
        /// text itself.
        /// </summary>
        public static string GenerateKey(Guid seed, int iterations)
        {
            string key = seed.ToString();
            for (int i = 0; i < iterations; i++)
                key = HashCode(key);
            return key;
        }

        /// <summary>
        /// A random password of letters, digits and signs, without look-alike characters.
        /// </summary>
        public static string GeneratePassword()
        {
            char[] password = new char[PasswordLength];
            for (int i = 0; i < password.Length; i++)
                password[i] = PasswordCharacters[RandomNumberGenerator.GetInt32(PasswordCharacters.Length)];
            return new string(password);
        }

        public static string Encrypt(string plainText, string key)
        {
            return new Encryptor(key).Encrypt(plainText);
        }
    }
}
