/*
 * Encrypts with AES in CBC mode under a fresh random IV, then appends an HMAC-SHA256 tag over
 * everything before it, giving payload + IV + ciphertext + tag. The string overloads wrap the byte
 * overloads with UTF8 and Base64. Decryption checks the tag before decrypting, so a changed byte
 * anywhere, including in the non-secret payload, gives null. Wrong key lengths throw instead.
 */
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
        public static string SimpleEncrypt(string _secret, byte[] _cryptKey, byte[] _authKey, byte[] _nonSecretPayload = null)
        {
            if (string.IsNullOrEmpty(_secret)) { throw new ArgumentException("Secret Message Required!", nameof(_secret)); }
            return Convert.ToBase64String(SimpleEncrypt(Encoding.UTF8.GetBytes(_secret), _cryptKey, _authKey, _nonSecretPayload));
        }

        /// <summary>Decrypts a Base64 message; null when it is malformed or fails the check.</summary>
        public static string SimpleDecrypt(string _encryptedMessage, byte[] _cryptKey, byte[] _authKey, int _nonSecretPayloadLength = 0)
        {
            CheckKeys(_cryptKey, _authKey);
            // Blank input returns null, but only after the keys are checked, so bad keys still
            // throw.
            if (string.IsNullOrWhiteSpace(_encryptedMessage)) { return null; }
            byte[] data;
            try { data = Convert.FromBase64String(_encryptedMessage); }
            catch (FormatException) { return null; }
            byte[] plain = SimpleDecrypt(data, _cryptKey, _authKey, _nonSecretPayloadLength);
            return plain == null ? null : Encoding.UTF8.GetString(plain);
        }

        /// <summary>Encrypts bytes: _nonSecretPayload + IV + ciphertext + tag.</summary>
        public static byte[] SimpleEncrypt(byte[] _secret, byte[] _cryptKey, byte[] _authKey, byte[] _nonSecretPayload = null)
        {
            CheckKeys(_cryptKey, _authKey);
            if (_secret == null || _secret.Length < 1) { throw new ArgumentException("Secret Message Required!", nameof(_secret)); }
            _nonSecretPayload ??= Array.Empty<byte>();

            // A new IV for each call makes the output differ from call to call for the same
            // secret.
            byte[] iv = RandomNumberGenerator.GetBytes(BlockBytes);
            byte[] cipher;
            using (Aes aes = Aes.Create())
            {
                aes.Key = _cryptKey;
                cipher = aes.EncryptCbc(_secret, iv, PaddingMode.PKCS7);
            }

            // With no payload, a 5-byte secret pads to one 16-byte block, giving 16 + 16 + 32 = 64
            // bytes. Any payload bytes add to the front.
            byte[] message = new byte[_nonSecretPayload.Length + iv.Length + cipher.Length + TagBytes];
            Buffer.BlockCopy(_nonSecretPayload, 0, message, 0, _nonSecretPayload.Length);
            Buffer.BlockCopy(iv, 0, message, _nonSecretPayload.Length, iv.Length);
            Buffer.BlockCopy(cipher, 0, message, _nonSecretPayload.Length + iv.Length, cipher.Length);
            using (HMACSHA256 hmac = new HMACSHA256(_authKey))
            {
                byte[] tag = hmac.ComputeHash(message, 0, message.Length - TagBytes);
                Buffer.BlockCopy(tag, 0, message, message.Length - TagBytes, TagBytes);
            }
            return message;
        }

        /// <summary>Checks the tag and decrypts; null when the message is too short, damaged or the keys are wrong.</summary>
        public static byte[] SimpleDecrypt(byte[] _encryptedMessage, byte[] _cryptKey, byte[] _authKey, int _nonSecretPayloadLength = 0)
        {
            CheckKeys(_cryptKey, _authKey);
            if (_encryptedMessage == null || _nonSecretPayloadLength < 0) { return null; }
            // What is left after the payload, IV and tag must be whole AES blocks, at least one.
            // For example, 64 bytes with no payload leaves 16 and is accepted, while 63 leaves 15
            // and gives null.
            int cipherLength = _encryptedMessage.Length - _nonSecretPayloadLength - BlockBytes - TagBytes;
            if (cipherLength < BlockBytes || cipherLength % BlockBytes != 0) { return null; }

            using (HMACSHA256 hmac = new HMACSHA256(_authKey))
            {
                byte[] tag = hmac.ComputeHash(_encryptedMessage, 0, _encryptedMessage.Length - TagBytes);
                // The tag is checked before any decryption, so padding is only looked at once the
                // tag is valid. FixedTimeEquals compares all 32 bytes in a time that does not
                // depend on where they differ.
                if (!CryptographicOperations.FixedTimeEquals(tag, _encryptedMessage.AsSpan(_encryptedMessage.Length - TagBytes))) { return null; }
            }

            // A padding error after a valid tag, as with a wrong crypt key but the right auth key,
            // throws CryptographicException, which becomes null here.
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = _cryptKey;
                    return aes.DecryptCbc(_encryptedMessage.AsSpan(_nonSecretPayloadLength + BlockBytes, cipherLength),
                        _encryptedMessage.AsSpan(_nonSecretPayloadLength, BlockBytes), PaddingMode.PKCS7);
                }
            }
            catch (CryptographicException) { return null; }
        }

        private static void CheckKeys(byte[] _cryptKey, byte[] _authKey)
        {
            // Each key must be exactly 32 bytes, or 256 bits. A null key or any other length
            // throws ArgumentException rather than returning null.
            if (_cryptKey == null || _cryptKey.Length != KeyBytes) { throw new ArgumentException($"Key needs to be {KeyBytes * 8} bit!", nameof(_cryptKey)); }
            if (_authKey == null || _authKey.Length != KeyBytes) { throw new ArgumentException($"Key needs to be {KeyBytes * 8} bit!", nameof(_authKey)); }
        }
    }
}
