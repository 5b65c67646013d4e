/*
 * Encrypts and decrypts byte arrays with AES, using a 128-bit key, 128-bit blocks and full-block
 * CFB feedback. The key is the first 16 bytes of the supplied privacy key, and the 16-byte IV is
 * the engine boots value, then the engine time value, then an 8-byte salt. CreateSalt supplies
 * salts from a process-wide counter that is seeded once at random. Decrypt must be given the same
 * key, boots, time and salt that Encrypt used, and every call returns exactly as many bytes as it
 * was given.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Cryptography {
    /// <summary>
    /// CFB-AES-128暗号化／復号処理クラス。
    /// </summary>
    public class CfbAes128 : ICryptography {
        // Byte Vevtor[8]
        private static UInt64 m_salt = 0;

        // shared value.
        private static Object sync = new Object();

        // 必須パスワード長（byte）
        private const int REQUIRED_LOCALPRIVACYPASSWORD_LENGTH = 16;

        // SALT長
        private const int SALT_LENGTH = 8;

        // 鍵長
        private const int KEY_LENGTH = 16;

        // IV長
        private const int IV_LENGTH = 16;

        // ブロック長
        private const int BLOCK_LENGTH = 16;

        // フィードバック長
        private const int FEEDBACK_LENGTH = 16;

        /// <summary>
        /// SALT長
        /// </summary>
        public int SaltLength {
            get {
                return SALT_LENGTH;
            }
        }

        /// <summary>
        /// SALT情報を作成する。
        /// </summary>
        /// <returns>SALT情報</returns>
        public Byte[] CreateSalt() {
            // m_salt is static, so every instance draws from one counter; the lock stops two
            // callers from reading and bumping it at once and getting the same salt.
            lock (sync) {
                Byte[] ret;
                // Zero marks a counter that has not been seeded yet: the first call fills eight
                // random bytes and uses them both as the salt and as the counter's starting value.
                if (0 == m_salt) {
                    // 生成
                    ret = new Byte[SALT_LENGTH];
                    RandomNumberGenerator.Create().GetBytes(ret);
                    m_salt = BitConverter.ToUInt64(ret, 0);
                }
                else if (UInt64.MaxValue <= m_salt) {
                    // At the top of the range the counter restarts at 1 rather than 0, because 0
                    // would make the next call reseed at random.
                    m_salt = 1;
                    ret = BitConverter.GetBytes(m_salt);
                }
                else {
                    m_salt += 1;
                    ret = BitConverter.GetBytes(m_salt);
                }

                // Reversing on little-endian hosts sends the counter most significant byte first
                // on every host, so counter 6 becomes 00 00 00 00 00 00 00 06; in the seeded case
                // the reversed random bytes are the big-endian form of the value just stored.
                if (BitConverter.IsLittleEndian) {
                    Array.Reverse(ret);
                    return ret;
                }
                else {
                    return ret;
                }
            }
        }

        /// <summary>
        /// 暗号化を実行する。
        /// </summary>
        /// <param name="i_source">暗号化する情報</param>
        /// <param name="i_localPrivacyPassword">primary_passwordにより生成されたP[16]</param>
        /// <param name="i_engineBoots">現在ブート回数</param>
        /// <param name="i_engineTime">最終ブートからの秒数</param>
        /// <param name="i_salt">SALT情報</param>
        /// <returns>暗号化した情報</returns>
        public Byte[] Encrypt(
            Byte[] i_source,
            Byte[] i_localPrivacyPassword,
            Int32 i_engineBoots,
            Int32 i_engineTime,
            Byte[] i_salt
        ) {
            // Null source, key or salt, a key shorter than 16 bytes and a salt that is not exactly
            // 8 bytes all throw before any cipher is built.
            if (null == i_source) {
                throw new ArgumentNullException();
            }

            if (null == i_localPrivacyPassword) {
                throw new ArgumentNullException();
            }

            if (i_localPrivacyPassword.Length < REQUIRED_LOCALPRIVACYPASSWORD_LENGTH) {
                throw new ArgumentException();
            }

            if (null == i_salt) {
                throw new ArgumentNullException();
            }

            if (SALT_LENGTH != i_salt.Length) {
                throw new ArgumentException();
            }

            // 暗号化
            RijndaelManaged crypt = new RijndaelManaged();
            {
                crypt.KeySize = 128;
                crypt.BlockSize = 128;
                crypt.Mode = CipherMode.CFB;
                crypt.FeedbackSize = 128;
                // Zero padding lets TransformFinalBlock take a source of any length; the padded
                // tail is cut off below.
                crypt.Padding = PaddingMode.Zeros;
                crypt.Key = createSecretKey(i_localPrivacyPassword);
                crypt.IV = createInitialVector(
                    i_engineBoots,
                    i_engineTime,
                    i_salt
                );
            }

            ICryptoTransform encryptor = crypt.CreateEncryptor();

            Byte[] ret = new Byte[i_source.Length];

            // 1.暗号器を使用して入力文字列のデータを変形させ、出力バッファーに書き込みます。
            Byte[] encrypted = encryptor.TransformFinalBlock(i_source, 0, i_source.Length);
            // Each CFB output byte depends only on the key, the IV and the plaintext up to that
            // point, so keeping the first source-length bytes loses nothing: a 37-byte source is
            // encrypted as 48 bytes and the first 37 are returned.
            for (Int32 idx = 0; idx < i_source.Length; ++idx) {
                ret[idx] = encrypted[idx];
            }

            return ret;
        }

        /// <summary>
        /// 復号化を実行する。
        /// </summary>
        /// <param name="i_source">暗号文</param>
        /// <param name="i_localPrivacyPassword">primary_passwordにより生成されたP[16]</param>
        /// <param name="i_engineBoots">現在ブート回数</param>
        /// <param name="i_engineTime">最終ブートからの秒数</param>
        /// <param name="i_salt">SALT情報</param>
        /// <returns>復号した情報</returns>
        public Byte[] Decrypt(
            Byte[] i_source,
            Byte[] i_localPrivacyPassword,
            Int32 i_engineBoots,
            Int32 i_engineTime,
            Byte[] i_salt
        ) {
            if (null == i_source) {
                throw new ArgumentNullException();
            }

            if (null == i_localPrivacyPassword) {
                throw new ArgumentNullException();
            }

            if (i_localPrivacyPassword.Length < REQUIRED_LOCALPRIVACYPASSWORD_LENGTH) {
                throw new ArgumentException();
            }

            if (null == i_salt) {
                throw new ArgumentNullException();
            }

            if (SALT_LENGTH != i_salt.Length) {
                throw new ArgumentException();
            }

            // 復号化
            RijndaelManaged crypt = new RijndaelManaged();
            {
                crypt.KeySize = 128;
                crypt.BlockSize = 128;
                crypt.Mode = CipherMode.CFB;
                crypt.FeedbackSize = 128;
                crypt.Padding = PaddingMode.Zeros;
                crypt.Key = createSecretKey(i_localPrivacyPassword);
                crypt.IV = createInitialVector(
                    i_engineBoots,
                    i_engineTime,
                    i_salt
                );
            }

            ICryptoTransform decryptor = crypt.CreateDecryptor();

            Byte[] ret = new Byte[i_source.Length];
            // Example: 37 bytes give blockCount 2 and remainder 5, so bytes 0 to 31 are decrypted
            // block by block and bytes 32 to 36 by the final step.
            Int32 blockCount = i_source.Length / BLOCK_LENGTH;
            Int32 remainder = i_source.Length % BLOCK_LENGTH;

            // ブロック（16byte）毎に復号を行う。
            for(Int32 blockIndex = 0; blockIndex < blockCount; ++blockIndex) {
                // The decryptor carries the CFB feedback from one block to the next, so the blocks
                // must be fed in order.
                decryptor.TransformBlock(i_source, blockIndex * BLOCK_LENGTH, BLOCK_LENGTH, ret, blockIndex * BLOCK_LENGTH);
            }

            // 残りのバイト列の復号を行う。
            Byte[] remainInputBuffer = new Byte[BLOCK_LENGTH];
            for(Int32 remainIndex = 0; remainIndex < remainInputBuffer.Length; ++remainIndex) {
                remainInputBuffer[remainIndex] = 0;
            }
            // The trailing partial block goes into a zeroed 16-byte buffer; in CFB the zeros after
            // it do not change the plaintext of the bytes before them.
            for(Int32 remainIndex = 0; remainIndex < remainder; ++remainIndex) {
                remainInputBuffer[remainIndex] = i_source[remainIndex + blockCount * BLOCK_LENGTH];
            }
            // 同期モードがCFBの場合、remainderのサイズを１６で指定すると
            // 内部でInvalidOperationExceptionがスローされるため、
            // 固定で１６を指定する。
            Byte[] remainDst = decryptor.TransformFinalBlock(remainInputBuffer, 0, BLOCK_LENGTH);
            // Only the first remainder bytes of the final output are kept; when the length is a
            // multiple of 16 the remainder is 0 and nothing from the final call is copied.
            for(Int32 remainIndex = 0; remainIndex < remainder; ++remainIndex) {
                ret[remainIndex + blockCount * BLOCK_LENGTH] = remainDst[remainIndex];
            }

            return ret;
        }

        /// <summary>
        /// 39.1.1 Secret Key
        /// primary_passwordにより生成される秘匿キーPを用いてKop[16]を作成し、
        /// Kop[16]の後ろからKey[16]を作成する。
        /// </summary>
        /// <param name="i_localPrivacyPassword">primary_passwordにより生成された
        /// ローカルPrivacy鍵</param>
        /// <returns>Secret Key値</returns>
        private Byte[] createSecretKey(Byte[] i_localPrivacyPassword) {
            // The first 16 bytes of the privacy key are used as they are, without hashing; any
            // later bytes are ignored, and both callers have already made sure at least 16 exist.
            Byte[] ret = new Byte[KEY_LENGTH];
            for(Int32 idx = 0; idx < KEY_LENGTH; ++idx) {
                ret[idx] = i_localPrivacyPassword[idx];
            }
            return ret;
        }

        /// <summary>
        /// 39.1.4 IV(Initialization Vector)
        /// </summary>
        /// <param name="i_engineBoots">現在ブート回数</param>
        /// <param name="i_engineTime">最終ブートからの秒数</param>
        /// <param name="i_salt">SALT情報</param>
        /// <returns>IV情報</returns>
        private Byte[] createInitialVector(
            Int32 i_engineBoots,
            Int32 i_engineTime,
            Byte[] i_salt
        ) {
            Byte[] ret = new Byte[IV_LENGTH];

            // HostToNetworkOrder makes both integers big-endian on every host, so boots 1 and time
            // 2 fill the IV with 00 00 00 01 00 00 00 02 followed by the salt, 4 + 4 + 8 = 16
            // bytes.
            Byte[] engineBoots = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(i_engineBoots));
            Byte[] engineTime = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(i_engineTime));
            for(Int32 idx = 0; idx < engineBoots.Length; ++idx) {
                ret[idx] = engineBoots[idx];
            }
            for(Int32 idx = 0; idx < engineTime.Length; ++idx) {
                ret[idx + engineBoots.Length] = engineTime[idx];
            }
            // Both callers reject any salt that is not 8 bytes, so this copy fills the last eight
            // IV bytes exactly.
            for(Int32 idx = 0; idx < i_salt.Length; ++idx) {
                ret[idx + engineBoots.Length + engineTime.Length] = i_salt[idx];
            }

            return ret;
        }
    }
}
