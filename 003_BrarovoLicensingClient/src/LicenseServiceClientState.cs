/*
 * Data-contract record of the license hash, restrictions-state hash and validity deadline, so the
 * client's stored license state can be serialized and compared.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Client
{
    [DataContract]
    internal sealed class LicenseServiceClientState
    {
        [DataMember]
        public int LicenseHash { get; set; }
        [DataMember]
        public int RestrictionsStateHash { get; set; }
        [DataMember]
        public DateTime ValidTill { get; set; }

        /// <summary>
        /// Formats all three values on one line.
        /// </summary>
        public override string ToString()
        {
            return string.Format("LicenseHash={0} RestrictionsStateHash={1} VaidTill={2}", LicenseHash,
                RestrictionsStateHash, ValidTill);
        }
    }
}
