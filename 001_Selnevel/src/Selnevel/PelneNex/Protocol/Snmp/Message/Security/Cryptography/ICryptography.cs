using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Cryptography
{
    /// <summary>
    /// A privacy cipher of the user-based security model.
    /// </summary>
    public interface ICryptography
    {
        int SaltLength { get; }

        Byte[] CreateSalt();

        Byte[] Encrypt(Byte[] i_source, Byte[] i_localPrivacyPassword, Int32 i_engineBoots, Int32 i_engineTime, Byte[] i_salt);

        Byte[] Decrypt(Byte[] i_source, Byte[] i_localPrivacyPassword, Int32 i_engineBoots, Int32 i_engineTime, Byte[] i_salt);
    }
}
