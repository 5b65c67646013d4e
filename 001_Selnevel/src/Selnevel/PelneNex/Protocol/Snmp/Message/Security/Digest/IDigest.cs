namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security.Digest
{
    /// <summary>
    /// An authentication hash of the user-based security model.
    /// </summary>
    public interface IDigest
    {
        int HmacDigestSize { get; }

        byte[] HmacDigest(byte[] i_key, byte[] i_destination);

        byte[] PasswordToKey(byte[] i_password, byte[] i_engineId);
    }
}
