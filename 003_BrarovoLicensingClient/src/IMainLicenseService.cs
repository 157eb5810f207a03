/*
 * Contract for obtaining connections per Guid/module pair, releasing them by ID, checking an ID
 * against a module, and reading the sandbox flag.
 */
using System;
using System.Collections.Generic;

using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Client
{
    public interface IMainLicenseService
    {
        GetConnectionsResponse GetConnections(IEnumerable<Pair<Guid, int>> connectionAndModuleIds);

        void ReleaseConnections(params Guid[] connectionIds);

        bool IsValidConnectionIdForModule(int moduleId, Guid connectionId);

        bool GetDeveloperSandboxModeInfo();
    }
}
