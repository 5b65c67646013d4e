/*
 * Maps an SNMPv3 security model value to an object built from the security parameter bytes,
 * supporting only the user-based model.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory {

    /// <summary>
    /// SNMPプロトコル Version 3 Securityのファクトリ
    /// </summary>
    public class SnmpV3SecurityModelFactory {

        /// <summary>
        /// セキュリティモデルを生成する
        /// </summary>
        /// <param name="i_securityModel">セキュリティのモデル</param>
        /// <param name="i_securityParameters">SecurityParameters</param>
        /// <returns>生成したセキュリティモデル</returns>
        /// <exception cref="NotSupportedException">サポートしていないセキュリティモデル</exception>
        public ISnmpV3SecurityModel Create(Constants.SecurityModel i_securityModel, byte[] i_securityParameters)
        {
            // Any other model value, including one not named in the enum, throws
            // NotSupportedException.
            if (i_securityModel == Constants.SecurityModel.UserbaseSecurityModel)
            {
                return new SnmpV3UserBasedSecurityModel( i_securityParameters );
            }
            else
                throw new NotSupportedException();
        }

    }

}
