/*
 * Encrypts and decrypts strings with AES, using the UTF-8 bytes of KeyValue as the key. Encrypt
 * uses the random IV that Aes.Create generates and returns Base64 of that IV followed by the
 * ciphertext. Decrypt takes those first 16 bytes back as the IV. Null or empty input is returned
 * unchanged, and any failure returns an empty string.
 */
namespace AIOTV2.Classes;

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class AESCryptography
{
    // Set from the setting appSettings:AESKey when the settings are read.
    internal static string KeyValue;

    public static string Encrypt(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        try
        {
            // AES accepts only 16, 24 or 32 key bytes; any other length, or a null KeyValue,
            // throws here and ends in the empty-string catch.
            byte[] key = Encoding.UTF8.GetBytes(KeyValue);
            using (Aes aes = Aes.Create())
            {
                using (var encryptor = aes.CreateEncryptor(key, aes.IV))
                {
                    using (var msEncrypt = new MemoryStream())
                    {
                        // Both streams must be disposed before msEncrypt.ToArray, because disposal
                        // writes the final padded block; reading earlier would drop the last
                        // block.
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(value);
                        }

                        var iv = aes.IV;
                        var encrypted = msEncrypt.ToArray();
                        // Layout is IV then ciphertext; for example, a 16-byte IV and 32 bytes of
                        // cipher give 48 bytes before Base64.
                        var resultNew = new byte[iv.Length + encrypted.Length];
                        Buffer.BlockCopy(iv, 0, resultNew, 0, iv.Length);
                        Buffer.BlockCopy(encrypted, 0, resultNew, iv.Length, encrypted.Length);
                        return Convert.ToBase64String(resultNew);
                    }
                }
            }
        }
        catch (System.Exception)
        {
            return string.Empty;
        }

    }

    public static string Decrypt(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        try
        {
            // A Base64 '+' turns into a space after URL form decoding, so spaces are mapped back
            // before decoding.
            value = value.Replace(" ", "+");
            var fullCipher = Convert.FromBase64String(value);
            var iv = new byte[16];
            // Input shorter than 16 bytes makes this length negative, which throws and returns an
            // empty string.
            var cipher = new byte[fullCipher.Length - iv.Length];

            Buffer.BlockCopy(fullCipher, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(fullCipher, iv.Length, cipher, 0, fullCipher.Length - iv.Length);

            byte[] key = Encoding.UTF8.GetBytes(KeyValue);

            using (Aes aes = Aes.Create())
            {
                using (var decryptor = aes.CreateDecryptor(key, iv))
                {
                    string result;
                    using (var msDecrypt = new MemoryStream(cipher))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            result = srDecrypt.ReadToEnd();
                        }
                    }

                    return result;
                }
            }
        }
        catch (System.Exception)
        {
            return string.Empty;
        }
    }
}
