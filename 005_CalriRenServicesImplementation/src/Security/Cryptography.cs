using System;
using System.Security.Cryptography;
using System.Text;

namespace CalriRen.Security
{
    /// <summary>
    /// Symmetric encryption of the protocol and prescription files, keyed by a pass phrase:
    /// AES-GCM under a PBKDF2 key, written as Base64 of salt, nonce, tag and cipher text.
    /// </summary>
    public static class Cryptography
    {
        private const int SaltSize = 16, NonceSize = 12, TagSize = 16, Iterations = 10000;

        public static string Encrypt(string text, string key)
        {
            var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
            var output = new byte[SaltSize + NonceSize + TagSize + plain.Length];
            var salt = output.AsSpan(0, SaltSize);
            var nonce = output.AsSpan(SaltSize, NonceSize);
            RandomNumberGenerator.Fill(salt);
            RandomNumberGenerator.Fill(nonce);
            using (var aes = new AesGcm(DeriveKey(key, salt), TagSize))
            {
                aes.Encrypt(nonce, plain, output.AsSpan(SaltSize + NonceSize + TagSize), output.AsSpan(SaltSize + NonceSize, TagSize));
            }
            return Convert.ToBase64String(output);
        }

        /// <summary>
        /// Returns an empty string when the text was not written with this key or is not an encrypted file.
        /// </summary>
        public static string Decrypt(string text, string key)
        {
            try
            {
                var input = Convert.FromBase64String(text.Trim());
                var plain = new byte[input.Length - SaltSize - NonceSize - TagSize];
                using (var aes = new AesGcm(DeriveKey(key, input.AsSpan(0, SaltSize)), TagSize))
                {
                    aes.Decrypt(input.AsSpan(SaltSize, NonceSize), input.AsSpan(SaltSize + NonceSize + TagSize), input.AsSpan(SaltSize + NonceSize, TagSize), plain);
                }
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static byte[] DeriveKey(string key, ReadOnlySpan<byte> salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key ?? string.Empty), salt, Iterations, HashAlgorithmName.SHA256, 32);
        }
    }
}
