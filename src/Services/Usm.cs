/*
 * Implements SNMPv3 user-based security as stateless static methods. A caller turns a password
 * into a key with PasswordToKey and binds it to one engine with Localize. The localised key then
 * serves Digest over a message, and Encrypt or Decrypt of its data, using a Salt built from boots
 * and a counter. The authentication type picks MD5 or SHA-1 for each hash. The encryption type
 * picks DES-CBC or AES128-CFB, with the AES mode built by hand on an ECB encryptor.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Fenvevo.Device.Applications.AddDeviceWizard;

namespace Jalrovik.CSharp.Common.Services
{
    /// <summary>
    /// The user-based security model of SNMPv3 (RFC 3414, RFC 3826): keys from passwords,
    /// HMAC-96 digests, DES-CBC and AES128-CFB privacy.
    /// </summary>
    internal static class Usm
    {
        /// <summary>
        /// Bytes kept from the HMAC: MD5 yields 16 and SHA-1 yields 20, and both are truncated to
        /// this length.
        /// </summary>
        public const int DigestLength = 12;
        /// <summary>
        /// Bytes of repeated password fed to the hash, which is one mebibyte.
        /// </summary>
        private const int PasswordStretch = 1048576;

        private static HashAlgorithm Hash(AuthenticationType type)
        {
            // Any value other than MD5 selects SHA-1.
            return type == AuthenticationType.MD5 ? (HashAlgorithm)MD5.Create() : SHA1.Create();
        }

        #region Keys
        /// <summary>The password hashed over a megabyte of its repetitions (RFC 3414 A.2).</summary>
        public static byte[] PasswordToKey(AuthenticationType type, string password)
        {
            byte[] pw = Encoding.UTF8.GetBytes(password ?? string.Empty);
            // A null or empty password yields a zero-length buffer, which also keeps the modulo
            // below from dividing by zero.
            byte[] stretched = new byte[pw.Length == 0 ? 0 : PasswordStretch];
            for (int i = 0; i < stretched.Length; i++)
            {
                // Cycles through the password: with a 5-byte password, byte 7 takes pw[2].
                stretched[i] = pw[i % pw.Length];
            }
            using (HashAlgorithm hash = Hash(type))
            {
                return hash.ComputeHash(stretched);
            }
        }

        /// <summary>The key localised to an engine: H(Ku | engineID | Ku).</summary>
        public static byte[] Localize(AuthenticationType type, byte[] passwordKey, byte[] engineId)
        {
            // Example: a 16-byte MD5 key and a 9-byte engine ID give 41 bytes, with the ID at
            // offset 16 and the second key copy at offset 25.
            byte[] input = new byte[passwordKey.Length * 2 + engineId.Length];
            passwordKey.CopyTo(input, 0);
            engineId.CopyTo(input, passwordKey.Length);
            passwordKey.CopyTo(input, passwordKey.Length + engineId.Length);
            using (HashAlgorithm hash = Hash(type))
            {
                return hash.ComputeHash(input);
            }
        }
        #endregion

        #region Authentication
        /// <summary>The first 12 bytes of the HMAC of the whole message, taken with its digest field zeroed.</summary>
        public static byte[] Digest(AuthenticationType type, byte[] key, byte[] message, int length)
        {
            using (HMAC hmac = type == AuthenticationType.MD5 ? (HMAC)new HMACMD5(key) : new HMACSHA1(key))
            {
                byte[] digest = new byte[DigestLength];
                // Only the first length bytes of message are hashed, so the buffer passed in may
                // be longer than the message.
                Array.Copy(hmac.ComputeHash(message, 0, length), digest, DigestLength);
                return digest;
            }
        }
        #endregion

        #region Privacy
        /// <summary>The msgPrivacyParameters of a new message: boots and a counter for DES, a 64-bit counter for AES.</summary>
        public static byte[] Salt(EncryptionType type, int boots, long counter)
        {
            byte[] salt = new byte[8];
            // For AES the two writes store the counter big-endian, so counter 0x100000002 becomes
            // 00 00 00 01 00 00 00 02. For DES the high half is replaced by boots.
            WriteInt(salt, 0, type == EncryptionType.DES ? boots : (int)(counter >> 32));
            WriteInt(salt, 4, (int)counter);
            return salt;
        }

        public static byte[] Encrypt(EncryptionType type, byte[] key, int boots, int time, byte[] salt, byte[] data)
        {
            return Transform(type, key, boots, time, salt, data, true);
        }

        public static byte[] Decrypt(EncryptionType type, byte[] key, int boots, int time, byte[] salt, byte[] data)
        {
            return Transform(type, key, boots, time, salt, data, false);
        }

        private static byte[] Transform(EncryptionType type, byte[] key, int boots, int time, byte[] salt, byte[] data, bool encrypt)
        {
            if (salt.Length != 8)
                throw new FormatException("bad privacy parameters");

            byte[] iv;
            if (type == EncryptionType.DES)
            {
                // DES-CBC: the key is the first 8 bytes of the localised key, the pre-IV the next 8 (RFC 3414 8.1.1).
                iv = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    // The IV is the second 8 key bytes XORed with the salt, so key needs at least
                    // 16 bytes.
                    iv[i] = (byte)(key[8 + i] ^ salt[i]);
                }

                // Rounds up to a whole DES block with zero bytes, so 13 bytes become 16. The
                // result keeps this padded length on decrypt too.
                byte[] padded = new byte[(data.Length + 7) / 8 * 8];
                data.CopyTo(padded, 0);
                using (DES des = DES.Create())
                {
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.None;
                    byte[] desKey = new byte[8];
                    Array.Copy(key, desKey, 8);
                    using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(desKey, iv) : des.CreateDecryptor(desKey, iv))
                    {
                        return transform.TransformFinalBlock(padded, 0, padded.Length);
                    }
                }
            }

            // AES128-CFB: the IV is boots, time and the salt (RFC 3826 3.1.2.1).
            iv = new byte[16];
            WriteInt(iv, 0, boots);
            WriteInt(iv, 4, time);
            salt.CopyTo(iv, 8);
            byte[] result = new byte[data.Length];
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                byte[] aesKey = new byte[16];
                Array.Copy(key, aesKey, 16);
                // CFB needs only the forward cipher, so one encryptor serves both directions. ECB
                // with no padding turns each 16-byte feedback block into a keystream block.
                using (ICryptoTransform cipher = aes.CreateEncryptor(aesKey, null))
                {
                    byte[] feedback = iv;
                    for (int pos = 0; pos < data.Length; pos += 16)
                    {
                        byte[] stream = cipher.TransformFinalBlock(feedback, 0, 16);
                        // The last block may be partial: 20 bytes give counts of 16 and then 4, so
                        // the output length equals the input length.
                        int count = Math.Min(16, data.Length - pos);
                        for (int i = 0; i < count; i++)
                        {
                            result[pos + i] = (byte)(data[pos + i] ^ stream[i]);
                        }
                        feedback = new byte[16];
                        // Feedback is always the ciphertext block: the output when encrypting and
                        // the input when decrypting.
                        Array.Copy(encrypt ? result : data, pos, feedback, 0, count);
                    }
                }
            }
            return result;
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            // Stored big-endian, so 0x01020304 is written as 01 02 03 04.
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
        #endregion
    }
}
