namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Cryptography
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// This class manages CBC-DES encryption algorithm.
    /// </summary>
    public class CbcDes : ICryptography
    {
        /// <summary>
        /// Length of password data required for encryption.
        /// </summary>
        private const int REQUIRED_LOCALPRIVACYPASSWORD_LENGTH = 16;

        /// <summary>
        /// The offset in length of password data required for encryption.
        /// </summary>
        private const int PREIVOFFSET_IN_LOCALPRIVACYPASSWORD = 8;
        
        /// <summary>
        /// Data length of Salt (required for encryption and decryption).
        /// </summary>
        private const int SALT_LENGTH = 8;
        
        /// <summary>
        /// Data length of secret key.
        /// </summary>
        private const int KEY_LENGTH = 8;

        /// <summary>
        /// Data length of initial vector.
        /// </summary>
        private const int IV_LENGTH = 8;

        /// <summary>
        /// Salt counter value for encryption.
        /// </summary>
        private static uint m_salt = 0;

        /// <summary>
        /// Ensure exclusivity when modifying salt values.
        /// </summary>
        private static object sync = new object();

        /// <summary>
        /// Gets the length of the required Salt data.
        /// </summary>
        public int SaltLength
        {
            get
            {
                return CbcDes.SALT_LENGTH;
            }
        }

        /// <summary>
        /// Generates new salt value.
        /// </summary>
        /// <returns>New salt value</returns>
        public byte[] CreateSalt()
        {
            // The salt is 8 bytes, but only the last 4 carry the counter. The first 4 always stay
            // zero.
            var result = new byte[CbcDes.SALT_LENGTH];

            // DES Salt is an up counter.  should specify unique initial value in each time
            lock (sync)
            {
                // Zero means the counter has not been seeded yet, so the first call starts from a
                // random value instead of 1. If that random value is itself zero, the next call
                // seeds again.
                if (0 == CbcDes.m_salt)
                {
                    var initialCount = new byte[4];
                    RandomNumberGenerator.Create().GetBytes(initialCount);
                    CbcDes.m_salt = BitConverter.ToUInt32(initialCount, 0);

                    // These raw random bytes are the same bytes BitConverter.GetBytes gives for
                    // m_salt, so later salts continue in the same byte order.
                    Buffer.BlockCopy(initialCount, 0, result, result.Length - initialCount.Length, initialCount.Length);

                    return result;
                }

                // At uint.MaxValue the counter wraps to 1, not 0, so it never falls back into the
                // unseeded state.
                if (CbcDes.m_salt >= uint.MaxValue)
                {
                    CbcDes.m_salt = 1;
                }
                else
                {
                    ++CbcDes.m_salt;
                }

                // The byte order follows the platform. On little-endian hardware the low byte of
                // the counter lands at index 4 of the salt.
                var countBinary = BitConverter.GetBytes(CbcDes.m_salt);

                Buffer.BlockCopy(countBinary, 0, result, result.Length - countBinary.Length, countBinary.Length);

                return result;
            }
        }

        /// <summary>
        /// Perform data encryption of the specified data size.
        /// </summary>
        /// <param name="i_source">Data series to be encrypted</param>
        /// <param name="i_localPrivacyPassword">Common Key</param>
        /// <param name="i_engineBoots">Target engine (SNMP agent) NumBoot</param>
        /// <param name="i_engineTime">Target engine (SNMP agent) RTD</param>
        /// <param name="i_salt">Salt</param>
        /// <returns>Encrypted data</returns>
        /// <exception cref="System.ArgumentNullException">Generated when an argument specifying null is passed</exception>
        /// <exception cref="System.ArgumentException">Generated if the data size of the argument is invalid</exception>
        /// <exception cref="System.Security.Cryptography.CryptographicException">Generated when performing encryption with illegal data</exception>
        public byte[] Encrypt
        (
            byte[] i_source,
            byte[] i_localPrivacyPassword,
            int i_engineBoots,
            int i_engineTime,
            byte[] i_salt
        )
        {
            if (null == i_source)
            {
                throw new ArgumentNullException();
            }

            if (null == i_localPrivacyPassword)
            {
                throw new ArgumentNullException();
            }

            // Only the first 16 bytes are used: bytes 0-7 become the DES key and bytes 8-15 the
            // pre-IV. Longer keys are accepted and the extra bytes ignored.
            if (i_localPrivacyPassword.Length < CbcDes.REQUIRED_LOCALPRIVACYPASSWORD_LENGTH)
            {
                throw new ArgumentException();
            }

            if (null == i_salt)
            {
                throw new ArgumentNullException();
            }

            if (CbcDes.SALT_LENGTH != i_salt.Length)
            {
                throw new ArgumentException();
            }

            var _desCryptoInstance = DES.Create();

            _desCryptoInstance.Mode = CipherMode.CBC;
            // Zero padding rounds the output up to whole 8-byte blocks, e.g. 13 bytes of input
            // give 16 bytes of ciphertext. The original length is not recorded.
            _desCryptoInstance.Padding = PaddingMode.Zeros;

            // The DES Key setter raises CryptographicException for weak or semi-weak keys.
            _desCryptoInstance.Key = createSecretKey(i_localPrivacyPassword);
            // The IV depends on the salt, so Decrypt must be given the same 8-byte salt that was
            // used here.
            _desCryptoInstance.IV = createInitialVector(i_localPrivacyPassword, i_salt);

            return _desCryptoInstance.CreateEncryptor().TransformFinalBlock(i_source, 0, i_source.Length);
        }


        /// <summary>
        /// Decrypts data of specific size.
        /// </summary>
        /// <param name="i_source">Data sequence to decrypt</param>
        /// <param name="i_localPrivacyPassword">Common Key</param>
        /// <param name="i_engineBoots">Target engine (SNMP agent) NumBoot</param>
        /// <param name="i_engineTime">Target engine (SNMP agent) RTD</param>
        /// <param name="i_salt">Salt</param>
        /// <returns>Decrypted data</returns>
        /// <exception cref="System.ArgumentNullException">Generated when an argument specifying null is passed</exception>
        /// <exception cref="System.ArgumentException">Generated if the data size of the argument is invalid</exception>
        /// <exception cref="System.Security.Cryptography.CryptographicException">Generated when performing decryption with invalid data</exception>
        public byte[] Decrypt
        (
            byte[] i_source,
            byte[] i_localPrivacyPassword,
            int i_engineBoots,
            int i_engineTime,
            byte[] i_salt
        )
        {
            if (null == i_source)
            {
                throw new ArgumentNullException();
            }

            if (null == i_localPrivacyPassword)
            {
                throw new ArgumentNullException();
            }

            if (i_localPrivacyPassword.Length < CbcDes.REQUIRED_LOCALPRIVACYPASSWORD_LENGTH)
            {
                throw new ArgumentException();
            }

            if (null == i_salt)
            {
                throw new ArgumentNullException();
            }

            if (CbcDes.SALT_LENGTH != i_salt.Length)
            {
                throw new ArgumentException();
            }

            var _desCryptoInstance = DES.Create();

            _desCryptoInstance.Mode = CipherMode.CBC;
            // With zero padding the ciphertext length must be a multiple of 8, or the decryptor
            // throws CryptographicException. Trailing zero bytes are not stripped from the result.
            _desCryptoInstance.Padding = PaddingMode.Zeros;

            _desCryptoInstance.Key = createSecretKey(i_localPrivacyPassword);
            _desCryptoInstance.IV = createInitialVector(i_localPrivacyPassword, i_salt);

            return _desCryptoInstance.CreateDecryptor().TransformFinalBlock(i_source, 0, i_source.Length);
        }

        /// <summary>
        /// Specifies the password for encryption and generates the secret key.
        /// </summary>
        ///<param name="i_localPrivacyPassword">Common Key</param>
        ///<returns>Secret key</returns>
        private byte[] createSecretKey(byte[] i_localPrivacyPassword)
        {
            var _result = new byte[CbcDes.KEY_LENGTH];

            // The key is bytes 0-7 of the password, copied unchanged.
            for (int i = 0; i < CbcDes.KEY_LENGTH; ++i)
            {
                _result[i] = i_localPrivacyPassword[i];
            }

            return _result;
        }

        /// <summary>
        /// Specify the password for encryption and generate the initial vector.
        /// </summary>
        /// <param name="i_localPrivacyPassword">Common Key</param>
        /// <param name="i_salt">Salt</param>
        /// <returns>Initial vector</returns>
        private byte[] createInitialVector(byte[] i_localPrivacyPassword, byte[] i_salt)
        {
            var _result = new byte[CbcDes.IV_LENGTH];

            for (int i = 0; i < CbcDes.IV_LENGTH; ++i)
            {
                // IV byte i is pre-IV byte i XOR salt byte i, e.g. 0x12 ^ 0x01 = 0x13.
                _result[i] = (byte)(i_localPrivacyPassword[i + CbcDes.PREIVOFFSET_IN_LOCALPRIVACYPASSWORD] ^ i_salt[i]);
            }

            return _result;
        }
    }
}
