/*
 * Pins SecurityUtils.HashCode to an uppercase SHA-256 hex digest. It also checks that Encrypt,
 * with a key from GenerateKey or any string, round-trips through Decryptor and rejects input it
 * did not produce.
 */
using System.Security.Cryptography;
using Silver.Security;

namespace Silver.BusinessControllers.Tests.Security
{
    public class SecurityUtilsTests
    {
        [Fact]
        public void HashCodeIsFixedSha256Hex()
        {
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", SecurityUtils.HashCode("abc"));
            Assert.NotEqual(SecurityUtils.HashCode("abc"), SecurityUtils.HashCode("abd"));
            Assert.Throws<ArgumentNullException>(() => SecurityUtils.HashCode(null));
        }

        [Theory]
        [InlineData("")]
        [InlineData("Grüße ✓ and a longer text that spans several cipher blocks of sixteen bytes")]
        public void WhatOneKeyEncryptsTheSameKeyDecrypts(string text)
        {
            string key = SecurityUtils.GenerateKey(Guid.NewGuid(), 1);
            string encrypted = SecurityUtils.Encrypt(text, key);

            // Two encryptions of one text under one key must differ, so Encrypt adds fresh
            // randomness on each call.
            Assert.NotEqual(encrypted, SecurityUtils.Encrypt(text, key));
            Assert.Equal(text, new Decryptor(key).Decrypt(encrypted));
        }

        [Fact]
        public void DecryptRefusesWrongKeyAndBadInput()
        {
            string encrypted = SecurityUtils.Encrypt("secret", "key");
            // Swapping the character at index 20 between A and B always changes it; the test
            // expects that change to be detected rather than decrypted.
            string altered = encrypted.Substring(0, 20) + (encrypted[20] == 'A' ? 'B' : 'A') + encrypted.Substring(21);

            Assert.ThrowsAny<CryptographicException>(() => new Decryptor("other key").Decrypt(encrypted));
            Assert.ThrowsAny<CryptographicException>(() => new Decryptor("key").Decrypt(altered));
            // Valid Base64 too short to be a ciphertext must throw a cryptographic error, while
            // text that is not Base64 throws FormatException.
            Assert.ThrowsAny<CryptographicException>(() => new Decryptor("key").Decrypt("c2hvcnQ="));
            Assert.Throws<FormatException>(() => new Decryptor("key").Decrypt("not base64!"));
        }
    }
}
