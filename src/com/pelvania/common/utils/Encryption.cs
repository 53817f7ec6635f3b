using System;
using System.Security.Cryptography;
using System.Text;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Authenticated encryption: AES-256-CBC with a random IV, then HMAC-SHA256 over
    /// (nonSecretPayload + IV + ciphertext) with the tag appended. Both keys are 32 bytes.
    /// Decryption returns null when the data is damaged, too short or the keys are wrong.
    /// </summary>
    public static class Encryption
    {
        private const int KeyBytes = 32;
        private const int BlockBytes = 16;
        private const int TagBytes = 32;

        /// <summary>Encrypts a UTF8 string and returns the message as Base64.</summary>
        public static string SimpleEncrypt(string secret, byte[] cryptKey, byte[] authKey, byte[] nonSecretPayload = null)
        {
            if (string.IsNullOrEmpty(secret)) { throw new ArgumentException("Secret Message Required!", nameof(secret)); }
            return Convert.ToBase64String(SimpleEncrypt(Encoding.UTF8.GetBytes(secret), cryptKey, authKey, nonSecretPayload));
        }

        /// <summary>Decrypts a Base64 message; null when it is malformed or fails the check.</summary>
        public static string SimpleDecrypt(string encryptedMessage, byte[] cryptKey, byte[] authKey, int nonSecretPayloadLength = 0)
        {
            CheckKeys(cryptKey, authKey);
            if (string.IsNullOrWhiteSpace(encryptedMessage)) { return null; }
            byte[] data;
            try { data = Convert.FromBase64String(encryptedMessage); }
            catch (FormatException) { return null; }
            byte[] plain = SimpleDecrypt(data, cryptKey, authKey, nonSecretPayloadLength);
            return plain == null ? null : Encoding.UTF8.GetString(plain);
        }

        /// <summary>Encrypts bytes: nonSecretPayload + IV + ciphertext + tag.</summary>
        public static byte[] SimpleEncrypt(byte[] secret, byte[] cryptKey, byte[] authKey, byte[] nonSecretPayload = null)
        {
            CheckKeys(cryptKey, authKey);
            if (secret == null || secret.Length < 1) { throw new ArgumentException("Secret Message Required!", nameof(secret)); }
            nonSecretPayload ??= Array.Empty<byte>();

            byte[] iv = RandomNumberGenerator.GetBytes(BlockBytes);
            byte[] cipher;
            using (Aes aes = Aes.Create())
            {
                aes.Key = cryptKey;
                cipher = aes.EncryptCbc(secret, iv, PaddingMode.PKCS7);
            }

            byte[] message = new byte[nonSecretPayload.Length + iv.Length + cipher.Length + TagBytes];
            Buffer.BlockCopy(nonSecretPayload, 0, message, 0, nonSecretPayload.Length);
            Buffer.BlockCopy(iv, 0, message, nonSecretPayload.Length, iv.Length);
            Buffer.BlockCopy(cipher, 0, message, nonSecretPayload.Length + iv.Length, cipher.Length);
            using (HMACSHA256 hmac = new HMACSHA256(authKey))
            {
                byte[] tag = hmac.ComputeHash(message, 0, message.Length - TagBytes);
                Buffer.BlockCopy(tag, 0, message, message.Length - TagBytes, TagBytes);
            }
            return message;
        }

        /// <summary>Checks the tag and decrypts; null when the message is too short, damaged or the keys are wrong.</summary>
        public static byte[] SimpleDecrypt(byte[] encryptedMessage, byte[] cryptKey, byte[] authKey, int nonSecretPayloadLength = 0)
        {
            CheckKeys(cryptKey, authKey);
            if (encryptedMessage == null || nonSecretPayloadLength < 0) { return null; }
            int cipherLength = encryptedMessage.Length - nonSecretPayloadLength - BlockBytes - TagBytes;
            if (cipherLength < BlockBytes || cipherLength % BlockBytes != 0) { return null; }

            using (HMACSHA256 hmac = new HMACSHA256(authKey))
            {
                byte[] tag = hmac.ComputeHash(encryptedMessage, 0, encryptedMessage.Length - TagBytes);
                if (!CryptographicOperations.FixedTimeEquals(tag, encryptedMessage.AsSpan(encryptedMessage.Length - TagBytes))) { return null; }
            }

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = cryptKey;
                    return aes.DecryptCbc(encryptedMessage.AsSpan(nonSecretPayloadLength + BlockBytes, cipherLength),
                        encryptedMessage.AsSpan(nonSecretPayloadLength, BlockBytes), PaddingMode.PKCS7);
                }
            }
            catch (CryptographicException) { return null; }
        }

        private static void CheckKeys(byte[] cryptKey, byte[] authKey)
        {
            if (cryptKey == null || cryptKey.Length != KeyBytes) { throw new ArgumentException($"Key needs to be {KeyBytes * 8} bit!", nameof(cryptKey)); }
            if (authKey == null || authKey.Length != KeyBytes) { throw new ArgumentException($"Key needs to be {KeyBytes * 8} bit!", nameof(authKey)); }
        }
    }
}
