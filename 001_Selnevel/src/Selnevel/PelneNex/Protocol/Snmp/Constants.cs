using System.Net.Sockets;
using System.ComponentModel;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    public class Constants
    {
        /// <summary>
        /// The smallest message size SNMP requires every agent to accept.
        /// </summary>
        public const int DEFAULT_MSG_MAX_SIZE = 484;

        public const int DEFAULT_TIMEOUT_MILLISEC_UNICAST = 3000;
        public const int DEFAULT_RETRY_COUNT_UNICAST = 3;
        /// <summary>
        /// Broadcast waits 30 s to gather replies from many devices, against 3 s per unicast try.
        /// </summary>
        public const int DEFAULT_TIMEOUT_MILLISEC_BROADCAST = 30000;
        /// <summary>
        /// Port 0 lets the OS choose the source port.
        /// </summary>
        public const int DEFAULT_SOURCE_PORT = 0;

        public const int SNMP_PORT = 161;

        /// OIDs for SNMPv3 SMOP Error Indication
        public const string ERROR_OID_USMSTATSUNSUPPORTEDSECLEVELS = "1.3.6.1.6.3.15.1.1.1.0";
        public const string ERROR_OID_USMSTATSNOTINTIMEWINDOWS = "1.3.6.1.6.3.15.1.1.2.0";
        public const string ERROR_OID_USMSTATSUNKNOWNUSERNAMES = "1.3.6.1.6.3.15.1.1.3.0";
        public const string ERROR_OID_USMSTATSUNKNOWNENGINEIDS = "1.3.6.1.6.3.15.1.1.4.0";
        public const string ERROR_OID_USMSTATSWRONGDIGESTS = "1.3.6.1.6.3.15.1.1.5.0";
        public const string ERROR_OID_USMSTATSDECRYPTIONERRORS = "1.3.6.1.6.3.15.1.1.6.0";
        /// <summary>
        /// A subtree prefix, not a ".0" instance like the others.
        /// </summary>
        public const string ERROR_OID_SNMPMPDSTATS = "1.3.6.1.6.3.11.2.1";
        public const string ERROR_OID_SNMPUNKNOWNSECURITYMODELS = "1.3.6.1.6.3.11.2.1.1.0";
        public const string ERROR_OID_SNMPINVALIDMSGS = "1.3.6.1.6.3.11.2.1.2.0";
        public const string ERROR_OID_SNMPUNKNOWNPDUHANDLERS = "1.3.6.1.6.3.11.2.1.3.0";
        public const string ERROR_OID_SNMPUNAVAILABLECONTEXTS = "1.3.6.1.6.3.12.1.4.0";
        public const string ERROR_OID_SNMPUNKNOWNCONTEXTS = "1.3.6.1.6.3.12.1.5.0";

        /// Authentication hash algorithm for SNMPv3
        public enum AuthenticationHashAlgorithm
        {
            /// <summary>
            /// Numbers follow the last arc of the standard USM protocol identifiers, so they are
            /// not contiguous.
            /// </summary>
            MD5 = 2,
            SHA1 = 3,
            SHA256 = 5,
            SHA384 = 6,
            SHA512 = 7
        }

        /// Privacy type for SNMPv3
        public enum PrivacyAlgorithm
        {
            DES = 2,
            AES128 = 4
        }

        /// Flag used for SNMPv3 communications
        public enum MsgFlags
        {
            /// <summary>
            /// Combinations of MsgFlagsBit, for example ReportableAuthPriv 0x07 = 0x04 | 0x02 |
            /// 0x01. Privacy without auth (0x02) has no member.
            /// </summary>
            NoAuthNoPriv = 0x00,
            AuthNoPriv = 0x01,
            AuthPriv = 0x03,
            ReportableNoAuthNoPriv = 0x04,
            ReportableAuthNoPriv = 0x05,
            ReportableAuthPriv = 0x07,
        }

        public enum MsgFlagsBit
        {
            PrivFlag = 0x02,
            AuthFlag = 0x01,
            ReportableFlag = 0x04,
        }

        /// Generic-Trap field for SNMPv1 Trap PDU
        public enum GenericTrap
        {
            ColdStart = 0,
            WarmStart = 1,
            LinkDown = 2,
            LinkUp = 3,
            AuthenticationFailure = 4,
            EgpNeighborLoss = 5,
            EnterpriseSpecific = 6,
        }

        /// <summary>
        /// SNMP error status
        /// </summary>
        public enum SnmpErrorStatus
        {
            /// <summary>
            /// 0–5 are the v1 error codes and 6–18 the later protocol codes. 19–30 follow the order
            /// of the ERROR_OID constants above and are not wire error-status values.
            /// </summary>
            NoError = 0,
            TooBig = 1,
            NoSuchName = 2,
            BadValue = 3,
            ReadOnly = 4,
            GenErr = 5,
            
            NoAccess = 6,
            WrongType = 7,
            WrongLength = 8,
            WrongEncoding = 9,
            WrongValue = 10,
            NoCreation = 11,
            InconsistentValue = 12,
            ResourceUnavailable = 13,
            CommitFailed = 14,
            UndoFailed = 15,
            AuthorizationError = 16,
            NotWritable = 17,
            InconsistentName = 18,
            usmStatsUnsupportedSecLevels = 19,
            usmStatsNotInTimeWindows = 20,

            usmStatsUnknownUserNames = 21,
            usmStatsUnknownEngineIDs = 22,
            usmStatsWrongDigests = 23,
            usmStatsDecryptionErrors = 24,
            snmpMPDStats = 25,
            snmpUnknownSecurityModels = 26,
            snmpInvalidMsgs = 27,
            snmpUnknownPDUHandlers = 28,
            snmpUnavailableContexts = 29,
            snmpUnknownContexts = 30,
        }
    }
}
