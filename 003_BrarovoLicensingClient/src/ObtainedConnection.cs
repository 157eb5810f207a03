/*
 * Serializable pairing of a module ID with a connection Guid; private setters leave it unchanged
 * after construction except by deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Client
{
    [DataContract]
    internal sealed class ObtainedConnection
    {
        [DataMember]
        public Guid ConnectionId { get; private set; }
        [DataMember]
        public int ModuleId { get; private set; }

        public ObtainedConnection(int moduleId, Guid connectionId)
        {
            ModuleId = moduleId;
            ConnectionId = connectionId;
        }
    }
}
