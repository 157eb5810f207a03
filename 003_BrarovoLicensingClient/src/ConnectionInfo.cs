using System;

namespace Brarovo.Licensing.Client
{
    /// <summary>
    /// A held connection: the module, its connection id, and whether it was granted locally
    /// rather than by the licence server.
    /// </summary>
    public sealed class ConnectionInfo
    {
        public ConnectionInfo(int moduleId, Guid connectionId, bool isLocal)
        {
            ModuleId = moduleId;
            ConnectionId = connectionId;
            IsLocal = isLocal;
        }

        public int ModuleId { get; private set; }

        public Guid ConnectionId { get; private set; }

        public bool IsLocal { get; private set; }
    }
}
