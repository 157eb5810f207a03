/*
 * Remembers one Guid per module ID as a request identifier; the dictionary is a data member, so
 * identifiers survive serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Brarovo.Licensing.Client
{
    [DataContract]
    internal sealed class RequestedConnections
    {
        [DataMember]
        private readonly Dictionary<int, Guid> requested = new Dictionary<int, Guid>();

        /// <summary>
        /// Returns the stored Guid, or creates, stores and returns a new one; for example, two
        /// calls for module 5 give the same Guid until ResetRequested(5).
        /// </summary>
        public Guid GetRequestedOrRequestNew(int moduleId)
        {
            Guid guid;
            return requested.TryGetValue(moduleId, out guid) ? guid : (requested[moduleId] = Guid.NewGuid());
        }

        public void ResetRequested(int moduleId)
        {
            requested.Remove(moduleId);
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var pair in requested)
            {
                builder.AppendLine(string.Format("{0}={1}", pair.Key, pair.Value));
            }

            return builder.Length <= 0 ? "Empty" : builder.ToString();
        }
    }
}
