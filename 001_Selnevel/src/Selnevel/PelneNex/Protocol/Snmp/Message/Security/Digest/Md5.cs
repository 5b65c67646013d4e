/*
 * Binds the Digest base to five .NET hash families. Each one gives its full digest length, which
 * is also the length of the keys PasswordToKey returns, and the shorter count of HMAC bytes that
 * HmacDigest keeps.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    using System.Security.Cryptography;

    /// <summary>
    /// MD5 keys are 16 bytes, and HMAC-MD5 output is cut from 16 bytes to 12.
    /// </summary>
    public class Md5 : Digest
    {
        protected override int _HmacDigestSize
        {
            get { return 12; }
        }
        
        protected override int _DigestSize
        {
            get { return 16; }
        }
        
        protected override HashAlgorithm CreateAlgorithm()
        {
            return MD5.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACMD5(key);
        }

        public Md5() : base()
        {
        }
    }

    /// <summary>
    /// SHA-1 keys are 20 bytes and the HMAC is cut to 12 bytes; PasswordToKey's working space is
    /// 20*2+32 = 72 bytes.
    /// </summary>
    public class Sha1 : Digest
    {
        protected override int _HmacDigestSize
        {
            get { return 12; }
        }
        
        protected override int _DigestSize
        {
            get { return 20; }
        }
        
        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA1.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA1(key);
        }
        
        public Sha1()
            : base()
        {
        }
    }

    /// <summary>
    /// SHA-256 keys are 32 bytes, and HmacDigest keeps 24 of the 32 HMAC bytes.
    /// </summary>
    public class Sha256 : Digest
    {
        protected override int _HmacDigestSize
        {
            get { return 24; }
        }
        
        protected override int _DigestSize
        {
            get { return 32; }
        }
        
        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA256.Create();
        }

        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA256(key);
        }
        
        public Sha256()
            : base()
        {
        }
    }

    /// <summary>
    /// SHA-384 keys are 48 bytes, and HmacDigest keeps 32 of the 48 HMAC bytes.
    /// </summary>
    public class Sha384 : Digest
    {
        protected override int _HmacDigestSize
        {
            get { return 32; }
        }
        
        protected override int _DigestSize
        {
            get { return 48; }
        }
        
        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA384.Create();
        }
        
        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA384(key);
        }

        public Sha384()
            : base()
        {
        }
    }

    /// <summary>
    /// SHA-512 keys are 64 bytes and HmacDigest keeps 48 of the 64 HMAC bytes; PasswordToKey's
    /// working space grows to 64*2+32 = 160 bytes.
    /// </summary>
    public class Sha512 : Digest
    {
        protected override int _HmacDigestSize
        {
            get { return 48; }
        }
        
        protected override int _DigestSize
        {
            get { return 64; }
        }

        protected override HashAlgorithm CreateAlgorithm()
        {
            return SHA512.Create();
        }
        
        protected override HMAC CreateHMAC(byte[] key)
        {
            return new HMACSHA512(key);
        }
        
        public Sha512()
            : base()
        {
        }
    }
}
