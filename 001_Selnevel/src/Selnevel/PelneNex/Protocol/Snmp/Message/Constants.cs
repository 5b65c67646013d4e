/*
 * Groups the numeric codes used when building and reading SNMP messages: protocol versions, error
 * statuses, generic trap kinds, the SNMPv3 message-flag bits with their named combinations, and
 * the user-based security model number.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    public class Constants
    {
        public enum SnmpVersion
        {
            V1 = 0,
            V3 = 3

        }

        public enum ErrorStatus
        {
            NoError = 0,
            /// <summary>
            /// Values after NoError count up implicitly, so TooBig is 1 and InconsistentName is 18;
            /// inserting a member in the middle shifts every code after it.
            /// </summary>
            TooBig,
            NoSuchName,
            BadValue,
            ReadOnly,
            GenErr,
            NoAccess,
            WrongType,
            WrongLength,
            WrongEncoding,
            WrongValue,
            NoCreation,
            InconsistentValue,
            ResourceUnavailable,
            CommitFailed,
            UndoFailed,
            AuthorizationError,
            NotWritable,
            InconsistentName,
        }

        public enum GenericTrap
        {
            ColdStart = 0,
            WarmStart = 1,
            LinkDown = 2,
            LinkUp = 3,
            AuthenticationFailure = 4,
            EgpNeighborLoss = 5,
            EnterpriseSpecific = 6
        }

        public enum MsgFlagsBit
        {
            AuthFlag = (1 << 0),
            PrivFlag = (1 << 1),
            ReportableFlag = (1 << 2)
        }

        /// <summary>
        /// Each combination is an OR of MsgFlagsBit values, e.g. ReportableAuthPriv 0x7 =
        /// Reportable 4 | Priv 2 | Auth 1; AUTH shares 0x1 with AuthNoPriv and PRIV shares 0x2 with
        /// Privacy, so turning these values back into names is ambiguous.
        /// </summary>
        public enum MsgFlags
        {
            NoAuthNoPriv = 0x0,
            AuthNoPriv = 0x1,
            AuthPriv = 0x3,
            ReportableNoAuthNoPriv = 0x4,
            ReportableAuthNoPriv = 0x5,
            ReportableAuthPriv = 0x7,
            AUTH = 0x1,
            PRIV = 0x2,
            Privacy = 0x2
        }

        public enum SecurityModel
        {
            UserbaseSecurityModel = 3
        }
    }
}
