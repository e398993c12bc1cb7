/*
 * Encrypts and authenticates byte blobs with AES-256 in CBC mode and an HMAC-SHA256 tag. A caller
 * derives a master key once with DeriveMasterKey and must pass the same key to both Encrypt and
 * TryDecrypt. Each call re-derives separate encryption and MAC keys from it through DeriveKeys.
 * TryDecrypt checks the header and the tag before it decrypts anything, and it reports bad input
 * by returning false instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Nanobot.Core
{
    /// <summary>
    /// Saves the player profile with AES-256 (CBC) + HMAC-SHA256.
    /// Format: "NBP1"(4) | version(1) | iv(16) | ciphertext | mac(32),
    /// mac = HMAC-SHA256(mac_key, everything before it). Keys are HMAC sub-keys of the
    /// master key.
    /// </summary>
    public static class SecureStorage
    {
        /// <summary>
        /// Written at offset 4. TryDecrypt rejects any other value, so changing this makes earlier
        /// saves unreadable.
        /// </summary>
        public const byte Version = 1;

        private const int IvSize = 16;
        private const int MacSize = 32;
        private const int HeaderSize = 5; // "NBP1" + version

        /// <summary>Master key from the build secret + device id (SHA-256).</summary>
        public static byte[] DeriveMasterKey(string appSecret, string deviceId)
        {
            // The "|" separator goes between the two strings, and the SHA-256 digest yields a
            // 32-byte master key.
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(appSecret + "|" + deviceId));
        }

        public static byte[] Encrypt(byte[] plain, byte[] masterKey)
        {
            DeriveKeys(masterKey, out byte[] encKey, out byte[] macKey);

            // A fresh random IV on each call makes two encryptions of the same profile produce
            // different blobs.
            var iv = new byte[IvSize];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(iv);

            byte[] cipher;
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = encKey;
                aes.IV = iv;
                using (var transform = aes.CreateEncryptor())
                    cipher = transform.TransformFinalBlock(plain, 0, plain.Length);
            }

            // For example, a 20-byte plaintext pads to 32 bytes under PKCS7, so the blob is 5 + 16
            // + 32 + 32 = 85 bytes.
            var blob = new byte[HeaderSize + IvSize + cipher.Length + MacSize];
            Buffer.BlockCopy(Magic, 0, blob, 0, 4);
            blob[4] = Version;
            Buffer.BlockCopy(iv, 0, blob, HeaderSize, IvSize);
            Buffer.BlockCopy(cipher, 0, blob, HeaderSize + IvSize, cipher.Length);

            int payloadLength = HeaderSize + IvSize + cipher.Length;
            using (var hmac = new HMACSHA256(macKey))
            {
                // The tag covers the magic, the version, the IV and the ciphertext, so a change to
                // any of them fails verification.
                byte[] mac = hmac.ComputeHash(blob, 0, payloadLength);
                Buffer.BlockCopy(mac, 0, blob, payloadLength, MacSize);
            }
            return blob;
        }

        /// <summary>Checks the MAC (constant time) and decrypts. false on any error.</summary>
        public static bool TryDecrypt(byte[] blob, byte[] masterKey, out byte[] plain)
        {
            plain = null;
            // The minimum is 5 + 16 + 16 + 32 = 69 bytes: a header, an IV, one cipher block and
            // the tag.
            if (blob == null || blob.Length < HeaderSize + IvSize + 16 + MacSize)
                return false;

            for (int i = 0; i < 4; i++)
                if (blob[i] != Magic[i])
                    return false;
            if (blob[4] != Version)
                return false; // unknown version

            DeriveKeys(masterKey, out byte[] encKey, out byte[] macKey);

            int body = blob.Length - MacSize;
            byte[] expected;
            using (var hmac = new HMACSHA256(macKey))
                expected = hmac.ComputeHash(blob, 0, body);

            // constant-time comparison
            int diff = 0;
            // The loop always runs over all 32 bytes, with no early exit.
            for (int i = 0; i < MacSize; i++)
                diff |= expected[i] ^ blob[body + i];
            if (diff != 0)
                return false;

            int cipherLength = body - HeaderSize - IvSize;
            // CBC output is always a whole number of 16-byte blocks, so any other length is
            // rejected before decryption.
            if (cipherLength <= 0 || cipherLength % IvSize != 0)
                return false;

            try
            {
                var iv = new byte[IvSize];
                Buffer.BlockCopy(blob, HeaderSize, iv, 0, IvSize);
                using (var aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = encKey;
                    aes.IV = iv;
                    using (var transform = aes.CreateDecryptor())
                        plain = transform.TransformFinalBlock(blob, HeaderSize + IvSize, cipherLength);
                }
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static readonly byte[] Magic = { (byte)'N', (byte)'B', (byte)'P', (byte)'1' };

        /// <summary>HMAC sub-keys of the master key: a dedicated label for each purpose.</summary>
        private static void DeriveKeys(byte[] masterKey, out byte[] encKey, out byte[] macKey)
        {
            // Each fixed label is hashed with the master key as the HMAC key. The same master key
            // always yields the same pair of 32-byte keys, which lets decryption rebuild them.
            using (var root = new HMACSHA256(masterKey))
            {
                encKey = root.ComputeHash(Encoding.UTF8.GetBytes("nanobot-enc"));
                macKey = root.ComputeHash(Encoding.UTF8.GetBytes("nanobot-mac"));
            }
        }
    }
}
