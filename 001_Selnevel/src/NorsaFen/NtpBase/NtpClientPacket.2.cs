namespace NorsaFen.NtpBase
{
    public class NtpClientPacket : NtpPacket
    {
        public NtpClientPacket(byte[] serverResponse)
        {
            Bytes = serverResponse;
        }
    }
}
