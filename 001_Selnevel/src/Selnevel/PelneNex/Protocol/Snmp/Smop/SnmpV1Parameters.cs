/*
 * Stores SNMPv1 community names alongside the inherited timeout and retry settings, and creates
 * the SNMPv1 requester from them together with SnmpV1Preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    /// <summary>
    /// SNMP V1 parameters.
    /// </summary>
    public class SnmpV1Parameters : SnmpParameters
    {
        /// <summary>
        /// Community names
        /// </summary>
        public string[] Communities
        {
            get
            { 
                // Returns a new array, so changes to it do not affect the stored list.
                return CommunityNames.ToArray();
            }
        }

        internal IList<string> CommunityNames { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SnmpV1Parameters()
        {
            CommunityNames = new List<string>();
        }

        /// <summary>
        /// Create a SnmpRequester.
        /// </summary>
        public override SnmpRequester CreateRequester(SnmpPreferences i_prefs)
        {
            try
            {
                // A preferences object of the wrong type becomes an ArgumentException, while a
                // null i_prefs casts without error and is passed on as null.
                var prefs = (SnmpV1Preferences)i_prefs;
                return new SnmpV1Requester(this, prefs);
            }
            catch (InvalidCastException)
            {
                throw new ArgumentException("SnmpV1Preferences is required.");
            }
        }

        /// <summary>
        /// Add community names.
        /// </summary>
        /// <param name="i_names">names</param>
        public void AddCommunityNames(params string[] i_names)
        {
            foreach (var name in i_names)
            {
                // Names are appended in order, and duplicates are kept.
                CommunityNames.Add(name);
            }
        }
    }
}
