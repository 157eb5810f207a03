/*
 * Keeps the serializable list of connections the client holds, each pairing a module ID with a
 * connection Guid. Lookups scan the list in order and return the first match or null. AddRange
 * appends without checking for duplicates, so the list may hold several entries for one module,
 * and the module-only lookup finds just the earliest of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Client
{
    [DataContract]
    internal sealed class ObtainedConnections
    {
        /// <summary>
        /// A named list subclass lets the collection data contract give each item the element name
        /// GetConnectionResult.
        /// </summary>
        [CollectionDataContract(ItemName = "GetConnectionResult")]
        private sealed class ObtainedConnectionsList : List<ObtainedConnection> {}

        [DataMember]
        readonly ObtainedConnectionsList obtainedConnections = new ObtainedConnectionsList();

        public ObtainedConnection TryGet(int moduleId)
        {
            return obtainedConnections.FirstOrDefault(res => res.ModuleId == moduleId);
        }

        public ObtainedConnection TryGet(int moduleId, Guid clientId)
        {
            return obtainedConnections.FirstOrDefault(x => x.ModuleId == moduleId && x.ConnectionId == clientId);
        }

        public ObtainedConnection TryGet(Guid connectionId)
        {
            return obtainedConnections.FirstOrDefault(res => res.ConnectionId == connectionId);
        }

        public void AddRange(IEnumerable<ObtainedConnection> connectionResults)
        {
            obtainedConnections.AddRange(connectionResults);
        }

        public void RemoveRange(IEnumerable<ObtainedConnection> connectionResults)
        {
            obtainedConnections.Remove(connectionResults);
        }

        public override string ToString()
        {
            return obtainedConnections.Count <= 0
                ? "Empty"
                : string.Join(", ",
                    obtainedConnections.Select(c => string.Format("({0}, {1})", c.ModuleId, c.ConnectionId)));
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and removals.
        /// </summary>
        public IEnumerable<ObtainedConnection> GetConnections()
        {
            return obtainedConnections;
        }
    }
}
