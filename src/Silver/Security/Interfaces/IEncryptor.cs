/*
 * Declares separate contracts for encrypting text and for decrypting it.
 */
namespace Silver.Security.Interfaces
{
    public interface IEncryptor
    {
        string Encrypt(string plainText);
    }

    public interface IDecryptor
    {
        string Decrypt(string encryptedText);
    }
}
