using System;

using Brarovo.Licensing.Core;

namespace Brarovo.Licensing.Client
{
    /// <summary>
    /// Provides means for working with license on client side.
    /// </summary>
    public interface ILicenseServiceClient
    {
        /// <summary>
        /// Gets the value that indicates the state of the license stored on client.
        /// </summary>
        /// <remarks>
        /// Value of <see cref="LicenseHash"/> may change with time, franchising and
        /// restrictions state both on clients and on the server.
        /// This fact could be usefull in client-server communication, where the amount of data transfered
        /// bettween them plays important role.
        /// </remarks>
        int LicenseHash { get; }

        /// <summary>
        /// Gets the value that indicates the state of the restrictions stored on client.
        /// </summary>
        /// <remarks>
        /// Value of <see cref="RestrictionsStateHash"/> may change with time, franchising and
        /// restrictions state both on clients and on the server.
        /// This fact could be usefull in client-server communication, where the amount of data transfered
        /// bettween them plays important role.
        /// </remarks>
        int RestrictionsStateHash { get; }

        /// <summary>
        /// Sets the service used for connection requests.
        /// </summary>
        /// <param name="mainService">Main license service.</param>
        void SetMainLicenseService(IMainLicenseService mainService);

        /// <summary>
        /// Overrides current license and restrictions state.
        /// </summary>
        /// <param name="licenseData">Serialized information about license.</param>
        /// <param name="licenseHash">License hash code to distingush current license from before it has been reset.</param>
        /// <param name="stateData">Serialized information about license restrictions state.</param>
        /// <param name="stateHash">Restrictions state hash code to distingush current state from before it has been reset.</param>
        /// <param name="validTill">Time till the state will be considered as valid.</param>
        void SetLicenseAndRestrictionsState(string licenseData, int licenseHash, string stateData, int stateHash,
           DateTime validTill);

        /// <summary>
        /// Gets license object.
        /// </summary>
        /// <returns>Deserialized license.</returns>
        License GetLicense();

        /// <summary>
        /// Gets restrictions state value.
        /// </summary>
        /// <typeparam name="T">Restriction state value type.</typeparam>
        /// <param name="moduleId">Checked module ID.</param>
        /// <param name="restrictionId">Restriciton ID.</param>
        /// <param name="defaultValue">Value, returned on exception.</param>
        /// <returns>Restriction state value.</returns>
        T GetRestrictionStateSafe<T>(int moduleId, RestrictionId restrictionId, T defaultValue);

        /// <summary>
        /// Gets maximum amount of connections given to the module by license.
        /// </summary>
        /// <param name="moduleId">ID of the module</param>
        /// <param name="checkOnDate">Check license state on this date</param>
        /// <returns>Maximum amount of connections allowed for module.</returns>
        /// <remarks>
        /// It's possible that the overall amount of connections is limitless
        /// due to the license;
        /// method doesn't check module presence in license.
        /// </remarks>
        int GetMaxAllowedConnections(int moduleId, DateTime checkOnDate);
        
        /// <summary>
        /// Tells if license allows module to run.
        /// </summary>
        /// <param name="moduleId">ID of the module.</param>
        /// <returns>True if license allows to use the module, false otherwise.</returns>
        bool IsModulePresent(int moduleId);

        /// <summary>
        /// Checks if the license state may be considered as valid.
        /// </summary>
        /// <returns>True if license state is valid, false otherwise.</returns>
        /// <remarks>
        /// If this method returns false, the client should provide
        /// the user with ability to load actual state from the licensing
        /// web-service. 
        /// </remarks>
        bool IsServiceStateValid();

        /// <summary>
        /// Checks if Developer's Sandbox is active.
        /// </summary>
        /// <returns>True if Developer's Sandbox is active. False otherwise.</returns>
        bool IsDeveloperSandboxMode();

        /// <summary>
        /// Gets the latest date the module could be used without purchase and without license.
        /// </summary>
        /// <param name="moduleId">ID of the module.</param>
        /// <returns>The moment in time till that the module would be usable, or null.</returns>
        DateTime? GetModuleExpireDateTime(int moduleId);

        /// <summary>
        /// Gets the connections to the modules from the service.
        /// </summary>
        /// <param name="moduleIds">Modules to get connection to</param>
        /// <returns>Arranged result of the connection set request.</returns>
        GetConnectionsResponse GetSingularConnections(params int[] moduleIds);

        /// <summary>
        /// Gets single pair connection to the module from the service.
        /// </summary>
        /// <param name="moduleId">Module to get connection to.</param>
        /// <param name="clientId">Unique client ID.</param>
        /// <returns>Arranged result of the connection set request.</returns>
        GetConnectionsResponse GetPluralConnection(int moduleId, Guid clientId);

        /// <summary>
        /// Releases the connections held for the given modules. The result reports whether the
        /// release succeeded.
        /// </summary>
        bool TryReleaseConnections(params int[] moduleIds);

        /// <summary>
        /// Releases the single connection with this ID. The result reports whether the release
        /// succeeded.
        /// </summary>
        bool TryReleaseConnection(Guid connectionId);

        /// <summary>
        /// Attempts to release every connection the client still holds. It returns nothing, so a
        /// caller cannot tell whether any release failed.
        /// </summary>
        void TryReleaseObtainedConnections();

        /// <summary>
        /// Checks whether the connection ID is valid for the module, for example before trusting a
        /// connection ID supplied by a client.
        /// </summary>
        bool IsValidConnectionIdForModule(int moduleId, Guid connectionId);

        /// <summary>
        /// Returns a snapshot of the held connections, so another process or store can keep them.
        /// </summary>
        ConnectionInfo[] GetObtainedConnections();

        /// <summary>
        /// Removes the given connections from the client's record of held connections.
        /// </summary>
        void DeleteObtainedConnections(ConnectionInfo[] connections);

        /// <summary>
        /// Adds connections obtained elsewhere to the client's record, so they can later be
        /// validated or released.
        /// </summary>
        void AddObtainedConnections(ConnectionInfo[] connections);
    }
}
