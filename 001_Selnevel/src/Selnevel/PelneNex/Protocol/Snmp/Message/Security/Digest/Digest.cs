/*
 * Turns a password into an engine-specific key and computes truncated HMACs, while each subclass
 * supplies the hash and HMAC algorithms and their sizes. PasswordToKey hashes one mebibyte of the
 * repeated password, then hashes that result wrapped around the engine ID, and returns DigestSize
 * bytes. HmacDigest keeps only the first HmacDigestSize bytes of the HMAC.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    using System.Security.Cryptography;

    public abstract class Digest : IDigest
    {
        protected abstract int _HmacDigestSize { get; }
        protected abstract int _DigestSize { get; }
        
        protected abstract HashAlgorithm CreateAlgorithm();
        
        protected abstract HMAC CreateHMAC(byte[] key);
        
        protected virtual int IterationCount
        {
            get
            {
                // This is 1,048,576 password bytes, which PasswordToKey hashes as 16,384 blocks of
                // 64 bytes.
                return 1024 * 1024;
            }
        }

        public int HmacDigestSize
        {
            get
            {
                return this._HmacDigestSize;
            }
        }

        public int DigestSize
        {
            get
            {
                return this._DigestSize;
            }
        }
        public int BlockSize
        {
            get
            {
                return 64;
            }
        }

        public byte[] HmacDigest(byte[] i_key, byte[] i_destination)
        {
            using HMAC algorithm = this.CreateHMAC(i_key);

            algorithm.TransformFinalBlock(i_destination, 0, i_destination.Length);

            // Truncates the HMAC: the 16-byte HMAC-MD5 output keeps only its first 12 bytes.
            var result = new byte[this.HmacDigestSize];

            for (int i = 0; i < this.HmacDigestSize; ++i)
            {
                result[i] = algorithm.Hash[i];
            }

            return result;
        }

        public byte[] PasswordToKey(byte[] i_password, byte[] i_engineId)
        {
            int passwordLength = i_password.Length;
            int engineIdLength = i_engineId.Length;

            // Holds one 64-byte password block, and later key, engine ID and key again; for Md5
            // the size is 16*2+32 = 64 bytes.
            var workingSpace = new byte[this.DigestSize * 2 + 32];
            int passwordOffset = 0;
            int count = 0;
            var block = new byte[this.BlockSize];

            using var algorithm = this.CreateAlgorithm();
            algorithm.Initialize();

            while (count < this.IterationCount)
            {
                for (int i = 0; i < this.BlockSize; ++i)
                {
                    // The offset keeps running across blocks, so the password repeats end to end.
                    // With an 8-byte password, each block starts again at password[0] because 64 %
                    // 8 = 0.
                    workingSpace[i] = i_password[passwordOffset++ % passwordLength];
                }

                algorithm.TransformBlock(workingSpace, 0, this.BlockSize, block, 0);

                count += this.BlockSize;
            }

            // A zero-length final block finishes the hash, so Hash now holds the intermediate key.
            algorithm.TransformFinalBlock(workingSpace, 0, 0);

            byte[] intermediateKey = (byte[])algorithm.Hash.Clone();

            for (int i = 0; i < this.DigestSize; ++i)
            {
                workingSpace[i] = intermediateKey[i];
            }

            for (int i = 0; i < engineIdLength; ++i)
            {
                workingSpace[this.DigestSize + i] = i_engineId[i];
            }

            for (int i = 0; i < this.DigestSize; ++i)
            {
                workingSpace[this.DigestSize + engineIdLength + i] = intermediateKey[i];
            }

            algorithm.Initialize();
            // Hashes key, engine ID, key; with Md5 and a 12-byte engine ID this is 16+12+16 = 44
            // bytes.
            algorithm.ComputeHash(workingSpace, 0, this.DigestSize * 2 + engineIdLength);

            return (byte[])algorithm.Hash.Clone();
        }

        protected Digest()
        {
        }
    }
}
