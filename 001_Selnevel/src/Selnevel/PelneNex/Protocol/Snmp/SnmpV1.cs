/*
 * Wraps SNMP version 1 Get, GetNext, Walk and Set operations around one message object built from
 * the community name given to the constructor. The string overloads parse dotted OIDs into uint
 * arrays and pass them to the uint[] overloads. Those overloads choose a GetRequest or
 * GetNextRequest PDU and hand it to one of two private helpers. The unicast helper returns one
 * SnmpGetResponse and a success flag, and the broadcast helper collects one response per replying
 * host. Walk calls the unicast GetNext helper again and again, feeding each returned OID back in
 * until a reply fails or leaves the root subtree. Every operation registers its PDU on the shared
 * m_snmpMessage before sending, so that message carries the PDU of the latest call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// SNMP V1 処理クラス.
    /// SNMP V1 について定義する.
    /// </summary>
    public class SnmpV1 : AbstractSnmp
    {
        /// <summary>
        /// SNMPメッセージ.
        /// </summary>
        private Message.ISnmpMessage m_snmpMessage;

        /// <summary>
        /// SNMP V1 処理クラスのコンストラクタ.
        /// </summary>
        /// <param name="i_stringEncoding">文字列のエンコード方式.</param>
        /// <param name="i_communityName">SNMPコミュニティ名.</param>
        public SnmpV1(System.Text.Encoding i_stringEncoding, string i_communityName)
        {
            //SNMPメッセージを作成
            this.m_snmpMessage = new Message.SnmpV1Message(i_communityName, i_stringEncoding);
        }

        /// <summary>
        /// SNMP V1 処理クラスのコンストラクタ.
        /// </summary>
        /// <param name="i_communityName">SNMPコミュニティ名.</param>
        public SnmpV1(byte[] i_communityName)
        {
            //SNMPメッセージを作成する
            this.m_snmpMessage = new Message.SnmpV1Message(i_communityName);
        }

        /// <summary>
        /// GETリクエスト（ユニキャスト）を送信する.
        /// </summary>
        public bool GetRequest(IPAddress i_target,
                               List<string> i_objectIdentifierList,
                               int i_timeoutMillisec,
                               int i_maxRetry,
                               out SnmpGetResponse o_snmpResponse)
        {
            //OBJECT IDENTIFIER配列に変換
            List<uint[]> objectIdentifier = new List<uint[]>();
            // Strings that Utility.StringOidToUintArray rejects are dropped without any error. The
            // request may therefore carry fewer OIDs than the list held, and if none parse, a
            // request with no varbinds is still sent.
            foreach (string identifier in i_objectIdentifierList)
            {
                uint[] oid;
                if (Utility.StringOidToUintArray(identifier, out oid))
                {
                    // A copy of the parsed array is stored, so the list holds arrays of its own
                    // rather than the one returned through the out variable.
                    objectIdentifier.Add((uint[])oid.Clone());
                }
            }

            // Returns the uint[] overload's result: false when no usable GetResponse came back,
            // and true otherwise, even when the agent reported an error status.
            return GetRequest(i_target, objectIdentifier, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
        }

        /// <summary>
        /// GETリクエスト（ユニキャスト）を送信する.
        /// </summary>
        public bool GetRequest(IPAddress i_target,
                               List<uint[]> i_objectIdentifierList,
                               int i_timeoutMillisec,
                               int i_maxRetry,
                               out SnmpGetResponse o_snmpResponse)
        {
            // This new GetRequest PDU serves only as a template. The helper clones it and adds one
            // varbind per requested OID to the clone.
            AbstractPdu snmpPdu = new Message.Pdu.GetRequest();
            return this.getAndGetNextRequest_unicast(i_target,
                                                     snmpPdu,
                                                     i_objectIdentifierList,
                                                     i_timeoutMillisec,
                                                     i_maxRetry,
                                                     out o_snmpResponse);
        }

        /// <summary>
        /// GETリクエスト（ブロードキャスト）を送信する.
        /// </summary>
        public void GetRequest_Broadcast(IPAddress i_target,
                                         List<string> i_objectIdentifierList,
                                         int i_timeoutMillisec,
                                         out List<SnmpGetResponse> o_snmpResponseList)
        {
            //OBJECT IDENTIFIER配列に変換
            List<uint[]> objectIdentifier = new List<uint[]>();
            // Parses the strings the same way as the unicast overload, so OIDs that cannot be
            // parsed are skipped rather than reported.
            foreach (string identifier in i_objectIdentifierList)
            {
                uint[] oid;
                if (Utility.StringOidToUintArray(identifier, out oid))
                {
                    objectIdentifier.Add((uint[])oid.Clone());
                }
            }
            // The broadcast path takes no retry count and returns no flag. Its only outcome is the
            // list, which is empty when no host gave a usable reply.
            this.GetRequest_Broadcast(i_target, objectIdentifier, i_timeoutMillisec, out o_snmpResponseList);
        }

        /// <summary>
        /// GETリクエスト（ブロードキャスト）を送信する.
        /// </summary>
        public void GetRequest_Broadcast(IPAddress i_target,
                                         List<uint[]> i_objectIdentifierList,
                                         int i_timeoutMillisec,
                                         out List<SnmpGetResponse> o_snmpResponseList)
        {
            // The same GetRequest template is passed to the broadcast helper, which clones it
            // before adding varbinds.
            AbstractPdu snmpPdu = new Message.Pdu.GetRequest();
            this.getAndGetNextRequest_broadcast(i_target,
                                                snmpPdu,
                                                i_objectIdentifierList,
                                                i_timeoutMillisec,
                                                out o_snmpResponseList);
        }

        /// <summary>
        /// GETNEXTリクエスト（ユニキャスト）を送信する.
        /// </summary>
        public bool GetNextRequest(IPAddress i_target,
                                   List<string> i_objectIdentifierList,
                                   int i_timeoutMillisec,
                                   int i_maxRetry,
                                   out SnmpGetResponse o_snmpResponse)
        {
            //OBJECT IDENTIFIER配列に変換
            List<uint[]> objectIdentifier = new List<uint[]>();
            // Same parsing as the other string overloads: OIDs that cannot be parsed are left out
            // of the request.
            foreach (string identifier in i_objectIdentifierList)
            {
                uint[] oid;
                if (Utility.StringOidToUintArray(identifier, out oid))
                {
                    objectIdentifier.Add((uint[])oid.Clone());
                }
            }

            // Returns false only when no usable GetResponse arrived. The agent's own error status
            // must be read from the response.
            return this.GetNextRequest(i_target, objectIdentifier, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
        }

        /// <summary>
        /// GETNEXTリクエスト（ユニキャスト）を送信する.
        /// </summary>
        public bool GetNextRequest(IPAddress i_target,
                                   List<uint[]> i_objectIdentifierList,
                                   int i_timeoutMillisec,
                                   int i_maxRetry,
                                   out SnmpGetResponse o_snmpResponse)
        {
            // A GetNextRequest asks the agent for the first OID after each given one, so the
            // returned varbinds name different OIDs than the ones requested.
            AbstractPdu snmpPdu = new Message.Pdu.GetNextRequest();
            return this.getAndGetNextRequest_unicast(i_target,
                                                     snmpPdu,
                                                     i_objectIdentifierList,
                                                     i_timeoutMillisec,
                                                     i_maxRetry,
                                                     out o_snmpResponse);
        }

        /// <summary>
        /// GETNEXTリクエスト（ブロードキャスト）を送信する.
        /// </summary>
        public void GetNextRequest_Broadcast(IPAddress i_target,
                                             List<string> i_objectIdentifierList,
                                             int i_timeoutMillisec,
                                             out List<SnmpGetResponse> o_snmpResponseList)
        {
            //OBJECT IDENTIFIER配列に変換
            List<uint[]> objectIdentifier = new List<uint[]>();
            // OIDs that cannot be parsed are skipped here as well.
            foreach (string identifier in i_objectIdentifierList)
            {
                uint[] oid;
                if (Utility.StringOidToUintArray(identifier, out oid))
                {
                    objectIdentifier.Add((uint[])oid.Clone());
                }
            }
            // Delegates to the uint[] overload, which builds the GetNextRequest template.
            this.GetNextRequest_Broadcast(i_target, objectIdentifier, i_timeoutMillisec, out o_snmpResponseList);
        }

        /// <summary>
        /// GETNEXTリクエスト（ブロードキャスト）を送信する.
        /// </summary>
        public void GetNextRequest_Broadcast(IPAddress i_target,
                                             List<uint[]> i_objectIdentifierList,
                                             int i_timeoutMillisec,
                                             out List<SnmpGetResponse> o_snmpResponseList)
        {
            // The template is cloned inside the broadcast helper, so this instance is not changed
            // by the call.
            AbstractPdu snmpPdu = new Message.Pdu.GetNextRequest();
            this.getAndGetNextRequest_broadcast(i_target,
                                                snmpPdu,
                                                i_objectIdentifierList,
                                                i_timeoutMillisec,
                                                out o_snmpResponseList);
        }

        /// <summary>
        /// SNMP Walk を実行する.
        /// </summary>
        public void Walk(IPAddress i_target,
                         string i_rootObjectIdentifier,
                         int i_timeoutMillisec,
                         int i_maxRetry,
                         out SnmpGetResponse o_walkResult)
        {
            uint[] oid;
            // Unlike the Get overloads, Walk does not skip a bad root OID. A string that fails to
            // parse raises ArgumentException.
            if (!Utility.StringOidToUintArray(i_rootObjectIdentifier, out oid))
            {
                //引数が不正
                throw new ArgumentException();
            }

            this.Walk(i_target, oid, i_timeoutMillisec, i_maxRetry, out o_walkResult);
        }

        /// <summary>
        /// SNMP Walk を実行する.
        /// </summary>
        public void Walk(IPAddress i_target,
                         uint[] i_rootObjectIdentifier,
                         int i_timeoutMillisec,
                         int i_maxRetry,
                         out SnmpGetResponse o_walkResult)
        {
            //引数チェック
            if (i_target == null)
            {
                throw new ArgumentNullException();
            }

            if (i_rootObjectIdentifier == null)
            {
                throw new ArgumentNullException();
            }

            string rootOid;
            // The root is turned back into dotted text once, because the subtree test below
            // compares the text of each returned OID against it.
            if (!Utility.UintArrayToOidString((uint[])i_rootObjectIdentifier.Clone(), out rootOid))
            {
                //引数が不正←到達することはない
                throw new ArgumentException();
            }

            // One GetNextRequest template is reused for every step. The helper clones it on each
            // call, so varbinds are added to the clones and never pile up on this template.
            AbstractPdu snmpPdu = new Message.Pdu.GetNextRequest();

            //次のOID
            uint[] nextOid = (uint[])i_rootObjectIdentifier.Clone();
            //取得結果
            List<SnmpVarBind> pooled = new List<SnmpVarBind>();
            //ステータス
            Constants.SnmpErrorStatus errorStatus = Constants.SnmpErrorStatus.GenErr;
            //エラー終了位置
            int errorIndex = 0;

            // This list is reused and holds only the current OID. It is cleared and refilled each
            // round, so each request asks for exactly one varbind.
            List<uint[]> oids = new List<uint[]>();

            // The loop ends in one of three ways: the send or reply check fails, the agent returns
            // an error status, or the next OID is outside the root subtree. Trace with root
            // 1.3.6.1.2.1.1: asking after the root yields 1.3.6.1.2.1.1.1.0, which is kept and
            // becomes the next request. This repeats until an OID such as 1.3.6.1.2.1.2.1.0 comes
            // back, and the loop stops without keeping it.
            while (true)
            {
                SnmpGetResponse response;

                oids.Clear();
                oids.Add(nextOid);

                if ((!this.getAndGetNextRequest_unicast(i_target,
                                                        snmpPdu,
                                                        oids,
                                                        i_timeoutMillisec,
                                                        i_maxRetry,
                                                        out response)) ||
                    (response.ErrorStatus != Constants.SnmpErrorStatus.NoError))
                {
                    // A failure partway through the walk does not discard earlier results. The
                    // varbinds pooled so far still go into the result, together with the status of
                    // the last good step.
                    break;
                }

                string nextStrOid = response.VarBindList[0].OidString;
                // The returned OID is stored as the next request's OID before the subtree check.
                // If the check fails, the loop exits and this value is never sent.
                nextOid = (uint[])response.VarBindList[0].OidUIntArray.Clone();

                //walkする範囲を抜けたなら終了
                if (!nextStrOid.StartsWith(rootOid + "."))
                {
                    // The subtree test is a prefix match on whole arcs. With root
                    // "1.3.6.1.2.1.1", an OID such as "1.3.6.1.2.1.10.5" is outside.
                    break;
                }

                //取得結果を登録
                pooled.Add(response.VarBindList[0]);
                //ステータスを記録
                errorStatus = response.ErrorStatus;
                // Only NoError replies reach this point, so once one varbind is pooled the result
                // reports NoError. If nothing was pooled, the status stays at the initial GenErr
                // and the index at 0, both for an immediate failure and for an empty subtree.
                errorIndex = response.ErrorIndex;
            }

            //取得結果を作成
            o_walkResult = new SnmpGetResponse(i_target,
                                               errorStatus,
                                               errorIndex,
                                               pooled);
        }

        /// <summary>
        /// SET リクエストを送信する（ユニキャスト）
        /// </summary>
        public bool SetRequest_Unicast(IPAddress i_target,
                                       List<SnmpSetRequest> i_setRequestList,
                                       int i_timeoutMillisec,
                                       int i_maxRetry,
                                       out SnmpGetResponse o_snmpResponse)
        {
            //引数チェック
            if (i_target == null)
            {
                throw new ArgumentNullException();
            }

            if (i_setRequestList == null)
            {
                throw new ArgumentNullException();
            }

            // Set builds a fresh PDU on each call instead of cloning a template. It fills the PDU
            // with the caller's varbinds, which carry the values to write.
            Message.Pdu.SetRequest snmpPdu = new Message.Pdu.SetRequest();

            //VarbindをPDUへ登録
            foreach (SnmpSetRequest request in i_setRequestList)
            {
                // Null requests and requests without a VarBind are skipped. A list with no usable
                // entries still sends a Set PDU that has no varbinds.
                if ((request != null) &&
                    (request.VarBind != null))
                {
                    snmpPdu.AddVarBind(request.VarBind);
                }
            }

            //SNMPメッセージへPDUを登録
            this.m_snmpMessage.RegisterPdu(snmpPdu);
            this.m_snmpMessage.ToByteArray();

            // Setリクエストを送信
            Message.ISnmpMessage result = this.sendUnicast(i_target,
                                                           this.m_snmpMessage,
                                                           i_timeoutMillisec,
                                                           i_maxRetry);
            // sendUnicast receives the timeout and retry count. A null return is treated as no
            // usable reply and gives false with a null response.
            if (result == null) //Set要求が失敗した
            {
                o_snmpResponse = null;
                return false;
            }

            //メッセージを解析
            Message.Pdu.GetResponse rspns = (result.Pdu as Message.Pdu.GetResponse);
            // A reply that carries any PDU other than GetResponse counts as a failure.
            if (rspns == null) //期待したGetResponseが返ってこなかった.
            {
                o_snmpResponse = null;
                return false;
            }

            //結果を採取
            Message.VarBind.AbstractVarBind[] varBinds = rspns.GetVarBindList();
            // A missing or empty varbind list also counts as a failure, so a true result always
            // follows a reply that carried at least one varbind.
            if (varBinds == null)
            {
                o_snmpResponse = null;
                return false;
            }
            else if (varBinds.Length == 0)
            {
                o_snmpResponse = null;
                return false;
            }

            //以下取得に成功した場合処理===

            List<SnmpVarBind> pool = new List<SnmpVarBind>();
            foreach (Message.VarBind.AbstractVarBind varBind in varBinds)
            {
                if (varBind != null)
                {
                    // Null entries in the reply are dropped, so the pool can hold fewer varbinds
                    // than the agent sent.
                    pool.Add(new SnmpVarBind(varBind));
                }
            }

            // True is returned whenever a GetResponse with varbinds arrived, even if its error
            // status says the set was refused, so callers must read ErrorStatus. The raw status is
            // cast directly to Constants.SnmpErrorStatus.
            o_snmpResponse = new SnmpGetResponse(i_target,
                                                 (Constants.SnmpErrorStatus)rspns.ErrorStatus,
                                                 rspns.ErrorIndex,
                                                 pool);
            return true;
        }

        /// <summary>
        /// GETまたはGETNEXTリクエスト（ユニキャスト）を送信し、結果を取得する
        /// </summary>
        /// <param name="i_target">ターゲットホストのIPアドレス</param>
        /// <param name="i_pdu">GetRequestまたはGetNextRequestのPDU</param>
        /// <param name="i_objectIdentifierList">取得したいOIDのリスト</param>
        /// <param name="i_timeoutMillisec">レスポンスを待つ時間</param>
        /// <param name="i_maxRetry">リトライ回数</param>
        /// <param name="o_snmpResponse">レスポンスの結果が格納される</param>
        /// <returns>true:正しく処理された, false:レスポンスを正しく取得できなかった</returns>
        private bool getAndGetNextRequest_unicast(IPAddress i_target,
                                                  AbstractPdu i_pdu,
                                                  List<uint[]> i_objectIdentifierList,
                                                  int i_timeoutMillisec,
                                                  int i_maxRetry,
                                                  out SnmpGetResponse o_snmpResponse)
        {
            //引数チェック
            if (i_target == null)
            {
                // The argument checks throw before anything is registered on the shared message,
                // so a rejected call leaves the message's PDU as it was.
                throw new ArgumentNullException();
            }
            if (i_pdu == null)
            {
                throw new ArgumentNullException();
            }
            if (i_objectIdentifierList == null)
            {
                throw new ArgumentNullException();
            }

            // The PDU is cloned so that the varbinds below go onto the copy. The caller's PDU,
            // which Walk reuses on every step, stays as it was passed in.
            AbstractPdu snmpPdu = (AbstractPdu)(i_pdu.Clone());

            //要求するObject Identifierを登録する
            foreach (uint[] identifier in i_objectIdentifierList)
            {
                // Requests carry only OIDs, so each varbind is given an SNMP NULL value as a
                // placeholder.
                Message.VarBind.Null param = new Message.VarBind.Null(identifier);
                snmpPdu.AddVarBind(param);
            }

            //SNMPメッセージへPDUを登録
            this.m_snmpMessage.RegisterPdu(snmpPdu);

            // GetまたはGetNextリクエストを送信
            Message.ISnmpMessage result = this.sendUnicast(i_target,
                                                           this.m_snmpMessage,
                                                           i_timeoutMillisec,
                                                           i_maxRetry);
            // A null result means sendUnicast produced no reply message after its attempts. The
            // out value is null whenever false is returned.
            if (result == null) //GetまたはGetNext要求が失敗した
            {
                o_snmpResponse = null;
                return false;
            }

            //メッセージを解析
            Message.Pdu.GetResponse rspns = (result.Pdu as Message.Pdu.GetResponse);
            // Only a GetResponse PDU is accepted as an answer to Get or GetNext.
            if (rspns == null) //期待したGetResponseが返ってこなかった.
            {
                o_snmpResponse = null;
                return false;
            }

            //結果を採取
            Message.VarBind.AbstractVarBind[] varBinds = rspns.GetVarBindList();
            // An absent or empty varbind list is treated the same as no reply. Walk relies on this
            // before it reads the first varbind.
            if (varBinds == null)
            {
                o_snmpResponse = null;
                return false;
            }
            else if (varBinds.Length == 0)
            {
                o_snmpResponse = null;
                return false;
            }

            //以下取得に成功した場合処理===

            List<SnmpVarBind> pool = new List<SnmpVarBind>();
            o_snmpResponse = null;
            // Null varbinds are left out, so the order of the remaining entries follows the reply
            // with the gaps closed.
            foreach (Message.VarBind.AbstractVarBind varBind in varBinds)
            {
                if (varBind != null)
                {
                    pool.Add(new SnmpVarBind(varBind));
                }
            }

            // The response records i_target as its host, not an address read from the reply.
            o_snmpResponse = new SnmpGetResponse(i_target,
                                                 (Constants.SnmpErrorStatus)rspns.ErrorStatus,
                                                 rspns.ErrorIndex,
                                                 pool);

            // True means a GetResponse with varbinds arrived, not that the agent reported NoError.
            return true;
        }

        /// <summary>
        /// GETまたはGETNEXTリクエスト（ブロードキャスト）を送信し、結果を取得する
        /// </summary>
        /// <param name="i_target">ターゲットホストのIPアドレス</param>
        /// <param name="i_pdu">GetRequestまたはGetNextRequestのPDU</param>
        /// <param name="i_objectIdentifierList">取得したいOIDのリスト</param>
        /// <param name="i_timeoutMillisec">レスポンスを待つ時間</param>
        /// <param name="o_snmpResponseList">レスポンスの結果が格納される</param>
        private void getAndGetNextRequest_broadcast(IPAddress i_target,
                                                    AbstractPdu i_pdu,
                                                    List<uint[]> i_objectIdentifierList,
                                                    int i_timeoutMillisec,
                                                    out List<SnmpGetResponse> o_snmpResponseList)
        {
            //引数チェック
            if (i_target == null)
            {
                throw new ArgumentNullException();
            }
            if (i_pdu == null)
            {
                throw new ArgumentNullException();
            }
            if (i_objectIdentifierList == null)
            {
                throw new ArgumentNullException();
            }

            // As in the unicast helper, varbinds are added to a clone of the given PDU.
            AbstractPdu snmpPdu = (AbstractPdu)(i_pdu.Clone());

            //要求するObject Identifierを登録する
            foreach (uint[] identifier in i_objectIdentifierList)
            {
                Message.VarBind.Null param = new Message.VarBind.Null(identifier);//OIDにはNullを入れて取得する.
                snmpPdu.AddVarBind(param);
            }

            //SNMPメッセージへPDUを登録
            this.m_snmpMessage.RegisterPdu(snmpPdu);

            //ブロードキャスト送信
            List<KeyValuePair<IPAddress, Message.ISnmpMessage>> result = this.sendBroadcast(i_target,
                                                                                             this.m_snmpMessage,
                                                                                             i_timeoutMillisec);

            //返答を集約
            o_snmpResponseList = new List<SnmpGetResponse>();
            // sendBroadcast yields one pair per address, keyed by IPAddress. A null message marks
            // an address without a usable reply, and that pair is skipped.
            foreach (KeyValuePair<IPAddress, Message.ISnmpMessage> pair in result)
            {
                //取得に失敗してる
                if (pair.Value == null)
                {
                    continue;
                }

                //解析
                Message.Pdu.GetResponse rspns = (pair.Value.Pdu as Message.Pdu.GetResponse);
                // Replies that are not GetResponse, or that have no varbinds, are dropped
                // silently. The list therefore holds only usable answers and may be empty.
                if (rspns == null)
                {
                    //期待するデータではなかった
                    continue;
                }

                //結果を採取
                Message.VarBind.AbstractVarBind[] varBinds = rspns.GetVarBindList();
                if ((varBinds == null) ||
                    (varBinds.Length == 0))
                {
                    continue;
                }

                //以下取得に成功した場合処理===

                List<SnmpVarBind> varBindPool = new List<SnmpVarBind>();
                foreach (Message.VarBind.AbstractVarBind varBind in varBinds)
                {
                    if (varBind != null)
                    {
                        varBindPool.Add(new SnmpVarBind(varBind));
                    }
                }

                //結果保存
                SnmpGetResponse buf = new SnmpGetResponse(pair.Key,
                                                          (Constants.SnmpErrorStatus)rspns.ErrorStatus,
                                                          rspns.ErrorIndex,
                                                          varBindPool);

                // Each entry is tagged with the replying host's address from the pair key. The
                // unicast path instead uses the target that was passed in.
                o_snmpResponseList.Add(buf);
            }
        }
    }
}
