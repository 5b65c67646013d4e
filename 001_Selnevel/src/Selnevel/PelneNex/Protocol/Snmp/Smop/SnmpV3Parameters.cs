/*
 * Holds the SNMPv3 user-based security settings (user name, authentication hash and password,
 * privacy algorithm and password, context name) and creates an SnmpV3Requester bound to them. Each
 * setter has a With… twin that returns the same instance, so calls can be chained. The string
 * setters match names without regard to case, and an unknown or null name turns that feature off.
 * The security level is worked out from which algorithms are set. ToHashAlgorithm and
 * ToPrivacyAlgorithm turn the settings into the security layer's enums and put in a default when a
 * feature is off.
 */
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV3Parameters : SnmpParameters
    {
        #region Enums

        /// <summary>
        /// ToHashAlgorithm casts these values by number, so each one must keep the same number as
        /// the matching member of the target enum.
        /// </summary>
        public enum AuthenticationHashAlgorithm
        {
            MD5 = 2,
            SHA1 = 3,
            SHA256 = 5,
            SHA384 = 6,
            SHA512 = 7,
            NOHASH = 0
        }

        /// <summary>
        /// ToPrivacyAlgorithm casts these values by number, so they must keep the same numbers as
        /// the target enum.
        /// </summary>
        public enum PrivacyAlgorithm
        {
            DES = 2,
            AES128 = 4,
            NOPRIV = 0
        }
        /// <summary>
        /// The values match the MsgFlags bits (AuthPriv 3 = Auth 1 | Priv 2), which lets MsgFlag
        /// cast directly. The Reportable bit is never included.
        /// </summary>
        internal enum SecurityLevel
        {
            NoAuthNoPriv = 0,
            AuthNoPriv = 1,
            AuthPriv = 3
        }
        #endregion

        public string UserName { get; private set; }
        public AuthenticationHashAlgorithm HashAlgorithmInfo { get; private set; }
        public string AuthenticationPassword { get; private set; }
        public PrivacyAlgorithm PrivacyAlgorithmInfo { get; private set; }
        public string PrivacyPassword { get; private set; }
        /// <summary>
        /// The constructor leaves this null. The requester encodes it with Encoding.UTF8.GetBytes,
        /// which throws on null, so set it (an empty string will do) before sending.
        /// </summary>
        public string ContextName { get; private set; }

        /// <summary>
        /// Privacy counts only when a hash is set: MD5 with NOPRIV gives AuthNoPriv, MD5 with
        /// AES128 gives AuthPriv, and NOHASH gives NoAuthNoPriv whatever the privacy algorithm is.
        /// </summary>
        internal SecurityLevel SecurityLV
        {
            get
            {
                var res = SecurityLevel.NoAuthNoPriv;
                if (HashAlgorithmInfo != AuthenticationHashAlgorithm.NOHASH)
                    res = (PrivacyAlgorithmInfo == PrivacyAlgorithm.NOPRIV) ? SecurityLevel.AuthNoPriv : SecurityLevel.AuthPriv;
                return res;
            }
        }
        /// <summary>
        /// Casting 0, 1 and 3 gives NoAuthNoPriv, AuthNoPriv and AuthPriv.
        /// </summary>
        public Message.Constants.MsgFlags MsgFlag => (Message.Constants.MsgFlags)SecurityLV;

        /// <summary>
        /// The defaults MD5 and AES128 make a fresh instance AuthPriv, with empty passwords.
        /// </summary>
        public SnmpV3Parameters() : base()
        {
            UserName = "";
            HashAlgorithmInfo = AuthenticationHashAlgorithm.MD5;
            AuthenticationPassword = "";
            PrivacyAlgorithmInfo = PrivacyAlgorithm.AES128;
            PrivacyPassword = "";
        }
        /// <summary>
        /// A null preferences object passes the cast, and the requester then makes its own. A
        /// preferences object of any other type becomes ArgumentException.
        /// </summary>
        public override SnmpRequester CreateRequester(SnmpPreferences i_prefs)
        {
            try
            {
                var prefs = (SnmpV3Preferences)i_prefs;
                return new SnmpV3Requester(this, prefs);
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("SnmpV1Preferences is required.");
            }
        }

        #region USM

        public void SetUserName(string i_userName)
        {
            UserName = i_userName;
        }

        public SnmpV3Parameters WithUserName(string i_userName)
        {
            SetUserName(i_userName);
            return this;
        }

        public void SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm i_algorithm)
        {
            HashAlgorithmInfo = i_algorithm;
        }

        public SnmpV3Parameters WithAuthenticationHashAlgorithm(AuthenticationHashAlgorithm i_algorithm)
        {
            SetAuthenticationHashAlgorithm(i_algorithm);
            return this;
        }

        public void SetAuthenticationHashAlgorithm(string i_algorithm)
        {
            // Matching uses culture-sensitive ToUpper. "sha256" gives SHA256, while "SHA-256" or
            // null gives NOHASH, which also drops SecurityLV to NoAuthNoPriv.
            switch (i_algorithm?.ToUpper())
            {
                case "MD5":
                    SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.MD5);
                    break;
                case "SHA1":
                    SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA1);
                    break;
                case "SHA256":
                    SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA256);
                    break;
                case "SHA384":
                    SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA384);
                    break;
                case "SHA512":
                    SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.SHA512);
                    break;
                default:
                    SetAuthenticationHashAlgorithm(AuthenticationHashAlgorithm.NOHASH);
                    break;
            }
        }

        public SnmpV3Parameters WithAuthenticationHashAlgorithm(string i_algorithm)
        {
            SetAuthenticationHashAlgorithm(i_algorithm);
            return this;
        }

        /// <summary>
        /// NOHASH is swapped for SHA1 so the security layer always gets a real algorithm.
        /// Authentication is kept off by the SecurityLV flags, not by this value.
        /// </summary>
        internal Constants.AuthenticationHashAlgorithm ToHashAlgorithm()
        {
            if (HashAlgorithmInfo == AuthenticationHashAlgorithm.NOHASH)
                return Constants.AuthenticationHashAlgorithm.SHA1;
            return (Constants.AuthenticationHashAlgorithm)HashAlgorithmInfo;
        }

        public void SetAuthenticalPassword(string i_password)
        {
            AuthenticationPassword = i_password;
        }

        public SnmpV3Parameters WithAuthenticalPassword(string i_password)
        {
            SetAuthenticalPassword(i_password);
            return this;
        }

        public void SetPrivacyAlgorithm(PrivacyAlgorithm i_algorithm)
        {
            PrivacyAlgorithmInfo = i_algorithm;
        }

        public SnmpV3Parameters WithPrivacyAlgorithm(PrivacyAlgorithm i_algorithm)
        {
            SetPrivacyAlgorithm(i_algorithm);
            return this;
        }

        /// <summary>
        /// "AES" and "AES128" map to AES128. Null or any other name turns privacy off.
        /// </summary>
        public void SetPrivacyAlgorithm(string i_algorithm)
        {
            // For example, "des" gives DES and "aes256" gives NOPRIV.
            switch (i_algorithm?.ToUpper())
            {
                case "DES":
                    SetPrivacyAlgorithm(PrivacyAlgorithm.DES);
                    break;
                case "AES":
                case "AES128":
                    SetPrivacyAlgorithm(PrivacyAlgorithm.AES128);
                    break;
                default:
                    SetPrivacyAlgorithm(PrivacyAlgorithm.NOPRIV);
                    break;
            }
        }

        public SnmpV3Parameters WithPrivacyAlgorithm(string i_algorithm)
        {
            SetPrivacyAlgorithm(i_algorithm);
            return this;
        }

        internal Constants.PrivacyAlgorithm ToPrivacyAlgorithm()
        {
            // NOPRIV is swapped for AES128 for the same reason. The flags from SecurityLV decide
            // whether encryption is used.
            if (PrivacyAlgorithmInfo == PrivacyAlgorithm.NOPRIV)
                return Constants.PrivacyAlgorithm.AES128;
            return (Constants.PrivacyAlgorithm)PrivacyAlgorithmInfo;
        }

        public void SetPrivacyPassword(string i_password)
        {
            PrivacyPassword = i_password;
        }

        public SnmpV3Parameters WithPrivacyPassword(string i_password)
        {
            SetPrivacyPassword(i_password);
            return this;
        }

        #endregion

        #region Context
        /// <summary>
        /// Writes the same property as SetContextName.
        /// </summary>
        [Obsolete("use SetContextName(name) instead.")]
        public void SetContextNames(string i_contextname)
        {
            ContextName = i_contextname;
        }

        public void SetContextName(string i_contextname)
        {
            ContextName = i_contextname;
        }

        public SnmpV3Parameters WithContextName(string i_contextname)
        {
            SetContextName(i_contextname);
            return this;
        }
        #endregion
    }
}
