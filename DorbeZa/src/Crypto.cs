/*
 * Encrypts a string with AES and returns Base64 of salt (16 bytes), IV, cipher text and an
 * HMAC-SHA256 tag (32 bytes). Both the AES key and the MAC key come from PBKDF2 over the secret
 * and the salt, so decryption rebuilds them from the salt at the front. Decryption checks the tag
 * before it decrypts. For example, "Premium" is 7 UTF-8 bytes and pads to one 16-byte block,
 * giving 16+16+16+32 = 80 bytes, or 108 Base64 characters.
 */
namespace DorbeZa
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// AES encryption of short texts with a key derived from a shared secret. The result holds
    /// the salt, the IV, the cipher text and an HMAC over them, in Base64; decrypting with another
    /// secret fails with a CryptographicException.
    /// </summary>
    public static class Crypto
    {
        private const int SaltSize = 16;
        private const int MacSize = 32;

        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            // A fresh random salt on each call gives a new key pair and output, even for the same
            // text and secret.
            byte[] salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            using (Aes aes = Aes.Create())
            using (var keys = new Rfc2898DeriveBytes(sharedSecret, salt, 10000))
            {
                // Successive GetBytes calls return successive derived bytes, so the AES key must
                // be taken before the MAC key, as decryption does.
                aes.Key = keys.GetBytes(32);
                byte[] macKey = keys.GetBytes(32);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                // The tag covers the salt and IV as well as the cipher text, so a change to any of
                // them fails the check.
                byte[] body = salt.Concat(aes.IV).Concat(cipher).ToArray();
                using (var hmac = new HMACSHA256(macKey))
                {
                    return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                }
            }
        }

        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] salt = data.Take(SaltSize).ToArray();
            // Everything except the trailing 32-byte tag; the salt sits at its front.
            byte[] body = data.Take(data.Length - MacSize).ToArray();
            using (Aes aes = Aes.Create())
            using (var keys = new Rfc2898DeriveBytes(sharedSecret, salt, 10000))
            {
                aes.Key = keys.GetBytes(32);
                byte[] macKey = keys.GetBytes(32);
                using (var hmac = new HMACSHA256(macKey))
                {
                    // Another secret derives another MAC key, so the tag differs and this throws
                    // before any decryption is tried.
                    if (!hmac.ComputeHash(body).SequenceEqual(data.Skip(body.Length)))
                        throw new CryptographicException("The text was not encrypted with this secret.");
                }
                // The IV comes right after the salt: for AES, BlockSize is 128 bits, so the IV is
                // bytes 16 to 31 and the cipher text starts at offset 32.
                aes.IV = body.Skip(SaltSize).Take(aes.BlockSize / 8).ToArray();
                int offset = SaltSize + aes.IV.Length;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(body, offset, body.Length - offset));
                }
            }
        }
    }
}
