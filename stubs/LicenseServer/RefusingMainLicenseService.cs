// Stand-in for the licence server, which can't be had here. It grants nothing: every connection
// request is refused, no connection id is valid and sandbox mode is off.
using System;
using System.Collections.Generic;
using System.Linq;

using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Client
{
    public sealed class RefusingMainLicenseService : IMainLicenseService
    {
        public GetConnectionsResponse GetConnections(IEnumerable<Pair<Guid, int>> connectionAndModuleIds)
        {
            return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Unlicensed, connectionAndModuleIds.First().Second);
        }

        public void ReleaseConnections(params Guid[] connectionIds)
        {
        }

        public bool IsValidConnectionIdForModule(int moduleId, Guid connectionId)
        {
            return false;
        }

        public bool GetDeveloperSandboxModeInfo()
        {
            return false;
        }
    }
}
