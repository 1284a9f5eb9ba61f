/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding. The key and IV are read
 * from Constants as UTF-8 bytes. A new Aes object is made for each call and disposed after it.
 * Cipher text is carried as base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-256 (CBC, PKCS7) with the key and IV from Constants. Cipher text is base64.
/// </summary>
public class CryptoUtils
{
    public static string AES256Encrypt(string plain)
    {
        using (var aes = CreateAes())
        using (var encryptor = aes.CreateEncryptor())
        {
            var bytes = Encoding.UTF8.GetBytes(plain);
            // The result is base64 of the cipher bytes.
            return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
        }
    }

    public static string AES256Decrypt(string base64)
    {
        using (var aes = CreateAes())
        using (var decryptor = aes.CreateDecryptor())
        {
            // Bad base64 throws FormatException, and a wrong key or corrupted data makes
            // TransformFinalBlock throw.
            var bytes = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
        }
    }

    private static Aes CreateAes()
    {
        var aes = Aes.Create();
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        // The key's UTF-8 byte length must be 16, 24 or 32, and the IV's must be 16, or the
        // setters throw.
        aes.Key = Encoding.UTF8.GetBytes((string)Constants.Instance.sercetKey);
        aes.IV = Encoding.UTF8.GetBytes((string)Constants.Instance.sercetIV);
        return aes;
    }
}
