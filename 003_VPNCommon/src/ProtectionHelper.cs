/*
 * EncryptString draws a new random salt and IV on each call, so the same text and key give
 * different output every time. DecryptString checks the MAC over salt, IV and cipher text before
 * any AES work, so a wrong key or one changed byte fails before decryption. Both ends go through
 * DeriveKeys, so its iteration count and the order of its two reads must stay the same for stored
 * text to open.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VPNCommon
{
    /// <summary>
    /// Protects text that the UI hands to the service with the key both ends share. The text is
    /// base64 of salt (16) | IV (16) | AES-256-CBC cipher text | HMAC-SHA256 (32); the AES and
    /// HMAC keys are derived from the key and the salt with PBKDF2 (SHA-256). Decrypting with
    /// another key, or altered text, throws CryptographicException.
    /// </summary>
    public static class ProtectionHelper
    {
        private const int SaltSize = 16;
        private const int BlockSize = 16;
        private const int MacSize = 32;
        private const int Iterations = 10000;

        public static string EncryptString(string key, string plainText)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            DeriveKeys(key, salt, out var encryptionKey, out var macKey);
            using (var aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plainBytes = Encoding.UTF8.GetBytes(plainText);
                    // Body is salt, then IV, then cipher text; the MAC is computed over all of it
                    // and appended last.
                    var body = salt.Concat(aes.IV).Concat(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length)).ToArray();
                    using (var hmac = new HMACSHA256(macKey))
                    {
                        return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                    }
                }
            }
        }

        public static string DecryptString(string key, string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            // The minimum is 16+16+16+32 = 80 bytes, because padding makes even empty text one
            // 16-byte cipher block.
            if (data.Length < SaltSize + BlockSize + BlockSize + MacSize)
            {
                throw new CryptographicException("The protected text is too short.");
            }

            var bodyLength = data.Length - MacSize;
            DeriveKeys(key, data.Take(SaltSize).ToArray(), out var encryptionKey, out var macKey);
            using (var hmac = new HMACSHA256(macKey))
            {
                var mac = hmac.ComputeHash(data, 0, bodyLength);
                var difference = 0;
                // Every byte is compared and the differences ORed together, rather than stopping
                // at the first mismatch, so the time taken does not depend on where the MACs
                // differ.
                for (int index = 0; index < MacSize; index++)
                {
                    difference |= mac[index] ^ data[bodyLength + index];
                }
                if (difference != 0)
                {
                    throw new CryptographicException("The key does not match the protected text.");
                }
            }

            using (var aes = Aes.Create())
            {
                aes.Key = encryptionKey;
                aes.IV = data.Skip(SaltSize).Take(BlockSize).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    // Cipher text runs from byte 32 to where the MAC begins; for 80 bytes of data,
                    // bodyLength is 48 and the cipher text is 16 bytes.
                    var offset = SaltSize + BlockSize;
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, offset, bodyLength - offset));
                }
            }
        }

        private static void DeriveKeys(string key, byte[] salt, out byte[] encryptionKey, out byte[] macKey)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(key, salt, Iterations, HashAlgorithmName.SHA256))
            {
                // Both reads continue one PBKDF2 output stream: bytes 0-31 become the AES-256 key
                // and bytes 32-63 the HMAC key, so swapping these lines changes both keys.
                encryptionKey = pbkdf2.GetBytes(32);
                macKey = pbkdf2.GetBytes(32);
            }
        }
    }
}
