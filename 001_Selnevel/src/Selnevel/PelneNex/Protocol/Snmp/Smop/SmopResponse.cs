/*
 * Holds the results of several SNMP operations, grouped by kind into Get, Walk, Next and Set lists
 * with one overall error status, and serializes them as a JSON data contract. The constructor
 * starts every list empty. Each lookup method searches one list by name and returns null when
 * nothing matches. ToString renders the entries as text, one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    [DataContract]
    [Serializable]
    public class SmopResponse
    {
        [DataMember]
        public IList<ResponseOid> Gets { get; set; }

        [DataMember]
        public IList<ResponseWalk> Walks { get; set; }

        [DataMember]
        public IList<ResponseNext> Nexts { get; set; }

        [DataMember]
        public IList<ResponseOid> Sets { get; set; }

        [DataMember]
        public ErrorStatus Status { get; set; }

        /// <summary>
        /// The values follow the SNMP error-status numbering from 0 to 18, and SnmpRequester fills
        /// Status by casting the agent's status by number, so these values must stay aligned with
        /// that numbering.
        /// </summary>
        public enum ErrorStatus
        {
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
            InconsistentName = 18
        }

        /// <summary>
        /// The lists start empty so the lookups and ToString can enumerate without null checks;
        /// data contract deserialization does not run constructors, so a deserialized instance gets
        /// its lists only from the JSON.
        /// </summary>
        public SmopResponse()
        {
            Gets = new List<ResponseOid>();
            Walks = new List<ResponseWalk>();
            Nexts = new List<ResponseNext>();
            Sets = new List<ResponseOid>();
        }

        /// <summary>
        /// Convert to json string
        /// </summary>
        public string ToJson()
        {
            var tempStream = new System.IO.MemoryStream();

            var serializer = new DataContractJsonSerializer(typeof(SmopResponse));
            // The whole object graph is written, including the nested response entries, which must
            // also be serializable as data contracts.
            serializer.WriteObject(tempStream, this);

            // ToArray copies every byte written, whatever the stream's current position.
            return Encoding.UTF8.GetString(tempStream.ToArray());
        }

        /// <summary>
        /// Get a response packet for Get command.
        /// </summary>
        /// <param name="i_name">name</param>
        /// <returns>response packet</returns>
        public ResponseOid GetOid(string i_name)
        {
            ResponseOid response = null;
            try
            {
                // When no entry matches, First throws InvalidOperationException, which is caught
                // below so the method returns null; if several entries share a name, the one added
                // first is returned.
                response = Gets.First<ResponseOid>(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
            }
            return response;
        }

        /// <summary>
        /// Get a response packet for Walk command.
        /// </summary>
        /// <param name="i_name">name</param>
        /// <returns>response packet</returns>
        public ResponseWalk GetWalk(string i_name)
        {
            ResponseWalk response = null;
            try
            {
                response = Walks.First(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
            }
            return response;
        }

        /// <summary>
        /// Uses the same lookup pattern as GetOid, over the Nexts list.
        /// </summary>
        public ResponseNext GetNext(string i_name)
        {
            ResponseNext response = null;
            try
            {
                response = Nexts.First(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
            }
            return response;
        }

        /// <summary>
        /// Get a response packet for Set command.
        /// </summary>
        /// <param name="i_name">name</param>
        /// <returns>response packet</returns>
        public ResponseOid SetOid(string i_name)
        {
            ResponseOid response = null;
            try
            {
                response = Sets.First<ResponseOid>(o => o.Name == i_name);
            }
            catch (InvalidOperationException)
            {
            }
            return response;
        }

        /// <summary>
        /// Create a string for display.
        /// </summary>
        /// <returns>string for display</returns>
        public override string ToString()
        {
            // Writes Gets, then Walks, then Sets, each entry followed by Environment.NewLine;
            // Nexts entries are not written.
            var sb = new StringBuilder();
            foreach (var resp in Gets)
            {
                sb.Append(resp.ToString()).Append(Environment.NewLine);
            }
            foreach (var resp in Walks)
            {
                sb.Append(resp.ToString()).Append(Environment.NewLine);
            }
            foreach (var resp in Sets)
            {
                sb.Append(resp.ToString()).Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
