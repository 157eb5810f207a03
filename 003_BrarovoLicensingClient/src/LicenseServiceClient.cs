/*
 * Keeps a license, a restrictions state and a service state behind one recursive reader-writer
 * lock, and writes every change to disk or another store through an ILicenseInformationAccessor. A
 * connection request is first answered from connections already held, then sent to the main
 * license service. Only when that call ends in an exception is it checked locally against the
 * module, expiry and connection-count rules of the license. Expiry checks can record an ExpireDate
 * in the restrictions state and reset its hash to 0. SetMainLicenseService must be called before
 * any method that reaches the main service.
 */
namespace Brarovo.Licensing.Client {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	using log4net;

	using Brarovo.Framework.Common;
	using Brarovo.Framework.Common.XmlSerialization;
	using Brarovo.Framework.Data;
	using Brarovo.Licensing.Core;
	using Brarovo.Licensing.Core.Restrictions;

	/// <summary>
	/// Every instance comes from CreateFileCached or CreateCustomCached, because the constructor is
	/// private.
	/// </summary>
	public sealed class LicenseServiceClient : ILicenseServiceClient {
		/// <summary>
		/// Assigned once in the static constructor, before any instance can log.
		/// </summary>
		private static readonly ILog Log;

		private readonly ILicenseInformationAccessor informationAccessor;
		/// <summary>
		/// Not readonly and null until SetMainLicenseService runs; calls made through it before
		/// then throw.
		/// </summary>
		private IMainLicenseService mainService;

		/// <summary>
		/// Recursion is needed because locked methods call other locked ones.
		/// GetSingularConnections holds an upgradeable lock and calls GetObtainedConnections, which
		/// takes a read lock. GetModuleExpireDateTime can reach SetRestrictionLocal, which takes
		/// the write lock. With ReaderWriterLockSlim a thread holding only a read lock cannot move
		/// up to the write lock, so paths that may write start with an upgradeable lock.
		/// </summary>
		private readonly ReaderWriterLockSlim licenseLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		/// <summary>
		/// Replaced as a whole on load and on SetLicenseAndRestrictionsState; changed in place by
		/// SetRestrictionLocal.
		/// </summary>
		private RestrictionsState restrictionsState = new RestrictionsState();
		/// <summary>
		/// Holds the two hashes and ValidTill, and is saved after each change to any of them.
		/// </summary>
		private LicenseServiceClientState serviceState = new LicenseServiceClientState();

		// Подключения, полученные от сервера лицензий.
		private ObtainedConnections obtainedConnectionsFromMainService = new ObtainedConnections();
		// Локальные подключения (сингулярные и плюральные вместе).
		private readonly Dictionary<Guid, int> localObtainedConnections = new Dictionary<Guid, int>();
		// Запрошенные на локальной системе плюральные подключения.
		private RequestedConnections requestedConnections = new RequestedConnections();

		/// <summary>
		/// Stays an empty License until a cached or received license replaces it.
		/// </summary>
		private License license = new License();

		private LicenseServiceClient(ILicenseInformationAccessor informationAccessor) {
			if (informationAccessor == null) throw new ArgumentNullException("informationAccessor");
			this.informationAccessor = informationAccessor;
		}

		public static ILicenseServiceClient CreateFileCached(string licenseFolder) {
			if (licenseFolder == null) throw new ArgumentNullException("licenseFolder");
			var result = new LicenseServiceClient(new LicenseInformationAccessor(licenseFolder));
			// The cached state is loaded here before the instance is returned; CreateCustomCached
			// skips this step, so its instance starts with empty state.
			result.LoadCachedInfo();
			return result;
		}

		public static ILicenseServiceClient CreateCustomCached(ILicenseInformationAccessor informationAccessor) {
			if (informationAccessor == null) throw new ArgumentNullException("informationAccessor");
			var result = new LicenseServiceClient(informationAccessor);
			return result;
		}

		/// <summary>
		/// Read without the lock; holds the hash passed with the last license set through
		/// SetLicenseAndRestrictionsState or loaded from cache.
		/// </summary>
		public int LicenseHash {
			get { return serviceState.LicenseHash; }
		}

		/// <summary>
		/// Set to 0 by SetRestrictionLocal after any local change to the restrictions state.
		/// </summary>
		public int RestrictionsStateHash {
			get { return serviceState.RestrictionsStateHash; }
		}

		static LicenseServiceClient() {
			Log = LogFactory.Instance.GetLogger(typeof (LicenseServiceClient));
			// Registers ConnectionsAndExpirations under a fixed name before any instance exists;
			// restriction thresholds are later cast to this type.
			EntitiesRegistryBase.AddType(typeof(ConnectionsAndExpirations), "ConnectionsAndExpirations");
		}

		// Для удобства установки из вне.
		// Зацикливания вызовов не должно быть!
		public void SetMainLicenseService(IMainLicenseService svc) {
			// Plain assignment without the lock; the service can be replaced at any time.
			this.mainService = svc;
		}

		/// <summary>
		/// Returns a clone, so callers cannot change the shared license outside the lock.
		/// </summary>
		public License GetLicense() {
			using (licenseLock.GetReadLock()) {
				// instance must be immutable!
				return LicenseInformationAccessor.Clone(license);
			}
		}

		/// <summary>
		/// Connection lists load first and each falls back to an empty instance. The license and
		/// the service state follow, and a failure of either ends the load early. The finally block
		/// still applies whichever of the two was read. For example, if the license loads but the
		/// state does not, the license is replaced and the old serviceState is kept. Exceptions are
		/// logged, not rethrown.
		/// </summary>
		private void LoadCachedInfo() {
			Log.Debug("Cached state loading started..");
			LicenseServiceClientState newServiceState = null;
			License newLicense = null;
			using (licenseLock.GetWriteLock()) {
				try {
					// Load fills the field directly through out, so when it reports failure the
					// field is replaced with an empty instance.
					if (!informationAccessor.Load(out requestedConnections))
						requestedConnections = new RequestedConnections();
					Log.DebugFormat("Requested connections: {0}", requestedConnections);

					if (!informationAccessor.Load(out obtainedConnectionsFromMainService))
						obtainedConnectionsFromMainService = new ObtainedConnections();
					Log.DebugFormat("Obtained connections: {0}", obtainedConnectionsFromMainService);

					if (!informationAccessor.Load(out newLicense)) {
						Log.Debug("Cached license loaded failed.");
						return;
					}
					Log.DebugFormat("License loaded: {0}", newLicense);

					if (!informationAccessor.Load(out newServiceState)) {
						Log.Debug("Service state loading failed.");
						return;
					}
					Log.DebugFormat("ServiceState loaded: {0}", newServiceState);

					var isValidState = IsLicenseServiceStateValid(newServiceState);
					Log.DebugFormat("ServiceState: {0}", isValidState ? "valid" : "expired or locked");

					// With an expired or missing ValidTill, the cached restrictions are ignored
					// and the current restrictionsState is kept.
					if (isValidState) {
						// Not mandatory!
						if (!informationAccessor.Load(out restrictionsState))
							restrictionsState = new RestrictionsState();
						Log.DebugFormat("RestrictionsState: {0}", restrictionsState);
					}
				}
				catch (Exception ex) {
					Log.Error("Unable to load cached license info.", ex);
				}
				finally {
					// The null-coalescing keeps the previous value for any part that was not read
					// before a return or an exception.
					license = newLicense ?? license;
					serviceState = newServiceState ?? serviceState;
					Log.Debug("Cashed state loaded.");
				}
			}
		}

		/// <summary>
		/// An empty or null licenseData or stateData means that part is unchanged. Each part that
		/// is given is deserialized, saved and has its hash updated. ValidTill is always
		/// overwritten and the service state is always saved, even when both strings are empty.
		/// </summary>
		public void SetLicenseAndRestrictionsState(string licenseData, int licenseHash, string stateData, int stateHash, DateTime validTill) {
			using (licenseLock.GetWriteLock()) {
				if (!String.IsNullOrEmpty(licenseData)) {
					license = Serializer.Deserialize<License>(licenseData, true);
					// Feature allowances are filled in before the license is saved and used.
					license.PopulateFeatureAllowances();
					informationAccessor.Save(license);
					serviceState.LicenseHash = licenseHash;
					Log.DebugFormat("New license obtained. Hash={0} License={1}", licenseHash, license);
				}
				if (!String.IsNullOrEmpty(stateData)) {
					var stateDictionary = Serializer.Deserialize<Dictionary<Pair, object>>(stateData, true);
					restrictionsState = new RestrictionsState(stateDictionary);
					informationAccessor.Save(restrictionsState);
					serviceState.RestrictionsStateHash = stateHash;
					Log.DebugFormat("New restrictions state obtained. Hash={0} Restrictions={1}", stateHash, restrictionsState);
				}
				serviceState.ValidTill = validTill;
				informationAccessor.Save(serviceState);
			}
		}

		/// <summary>
		/// Compares with local time strictly, so a ValidTill equal to now already counts as
		/// expired.
		/// </summary>
		private static bool IsLicenseServiceStateValid(LicenseServiceClientState state) {
			return state.ValidTill > DateTime.Now;
		}

		public bool IsServiceStateValid() {
			using (licenseLock.GetReadLock()) {
				return IsLicenseServiceStateValid(serviceState);
			}
		}

		private bool IsRestrictionsStateHasModuleExpiration(int moduleId) {
			return restrictionsState.IsStatePresent(moduleId, RestrictionId.ExpireDate);
		}

		/// <summary>
		/// Returns null, meaning expired, when the restrictions state already has an ExpireDate for
		/// the module. It also returns null when checkOnDate is past the threshold, and that first
		/// expiry is recorded. For example, a threshold one day after checkOnDate returns the
		/// threshold, and one day before records the expiry and returns null.
		/// </summary>
		private DateTime? IsModuleExpireDateTimeFromRestrictionsState(int moduleId, DateTime checkOnDate, DateTime threshold) {
			// Once recorded, the expiry wins over any later date, such as after the clock moves
			// back. It lasts until the restrictions state is replaced.
			if (IsRestrictionsStateHasModuleExpiration(moduleId)) {
				Log.DebugFormat("Already expired: {0}", moduleId);
				return null;
			}
			if (checkOnDate > threshold) {
				Log.DebugFormat("First time expired {0}={1}", moduleId, checkOnDate);
				SetModuleExpiredLocal(moduleId, checkOnDate);
				return null;
			}
			return threshold;
		}

		private DateTime? GetModuleExpireDateTimeByExpiredDateRestriction(int moduleId, DateTime checkOnDate) {
			// Uses checkOnDate as the fallback; the threshold must be a DateTime or the cast
			// fails.
			var threshold = GetRestrictionThresholdSafe(moduleId, RestrictionId.ExpireDate, checkOnDate);
			return IsModuleExpireDateTimeFromRestrictionsState(moduleId, checkOnDate, threshold);
		}

		/// <summary>
		/// Picks the first list item that has no To or whose To plus one day is not before
		/// checkOnDate. An item ending at the start of a day therefore still counts until the start
		/// of the next day. The list order decides which item is chosen. The returned date is the
		/// item's To without the extra day, or MaxValue when To is null.
		/// </summary>
		private DateTime? GetModuleExpireDateTimeByConnectionsAndExpirationsdDateRestriction(int moduleId, DateTime checkOnDate) {
			Restriction restriction;
			if (!license.TryGetRestriction(moduleId, RestrictionId.ConnectionsAndExpirations, out restriction)) {
				throw new BrarovoException("Restriction 'ConnectionsAndExpirations' must be present.");
			}
			var list = ((ConnectionsAndExpirations) restriction.Threshold).List;
			ConnectionsAndExpirationsRestriction foundItem = null;
			foreach (var item in list) {
				if (foundItem == null && (item.To == null || item.To.Value.AddDays(1) >= checkOnDate)) {
					// Найден первый элемент с неистекшим лицензионным периодом.
					foundItem = item;
				}
			}
			// A recorded expiry is checked only after the scan and overrides any item found.
			if (IsRestrictionsStateHasModuleExpiration(moduleId)) {
				return null;
			}
			if (foundItem != null) {
				return foundItem.To ?? DateTime.MaxValue;
			}
			// No valid item found: the expiry is recorded directly, and later calls return null
			// through the check above.
			SetRestrictionLocal(moduleId, RestrictionId.ExpireDate, checkOnDate);
			return null;
		}

		/// <summary>
		/// Returns null for a module absent from the license and MaxValue when neither expiry
		/// restriction exists. When both are present, ExpireDate is used and
		/// ConnectionsAndExpirations is ignored.
		/// </summary>
		private DateTime? GetModuleExpireDateTimeInternal(int moduleId, DateTime checkOnDate) {
			if (!license.IsModulePresent(moduleId)) return null;
			bool hasExpiredRestriction = license.IsRestrictionPresent(moduleId, RestrictionId.ExpireDate);
			bool hasConnectionsRestriction = license.IsRestrictionPresent(moduleId, RestrictionId.ConnectionsAndExpirations);
			if (!hasExpiredRestriction && !hasConnectionsRestriction) {
				// Бессрочная лицензия.
				return DateTime.MaxValue;
			}
			if (hasExpiredRestriction) {
				return GetModuleExpireDateTimeByExpiredDateRestriction(moduleId, checkOnDate);
			}
			return GetModuleExpireDateTimeByConnectionsAndExpirationsdDateRestriction(moduleId, checkOnDate);
		}

		public DateTime? GetModuleExpireDateTime(int moduleId) {
			// An upgradeable lock is used because the expiry path may take the write lock to
			// record an expiry. A null result means the module is unlicensed or expired.
			using (licenseLock.GetUpgradeableReadLock()) {
				return GetModuleExpireDateTimeInternal(moduleId, DateTime.Now);
			}
		}

		private T GetRestrictionThresholdSafe<T>(int moduleId, RestrictionId restrictionId, T defaultValue) {
			using (licenseLock.GetReadLock()) {
				Restriction restriction;
				// The threshold is cast unchecked to T.
				if (license.TryGetRestriction(moduleId, restrictionId, out restriction)) {
					return (T) restriction.Threshold;
				}
				return defaultValue;
			}
		}

		public T GetRestrictionStateSafe<T>(int moduleId, RestrictionId restrictionId, T defaultValue) {
			using (licenseLock.GetReadLock()) {
				return restrictionsState.GetStateSafe(moduleId, restrictionId, defaultValue);
			}
		}

		public bool IsModulePresent(int moduleId) {
			using (licenseLock.GetReadLock()) {
				return license.IsModulePresent(moduleId);
			}
		}

		/// <summary>
		/// The main service is asked outside the lock, and its answer is combined with two checks
		/// on the license: a hardware id of "0" and one fixed module id.
		/// </summary>
		public bool IsDeveloperSandboxMode() {
			var isSandbox = mainService.GetDeveloperSandboxModeInfo();
			using (licenseLock.GetReadLock()) {
				return
					isSandbox ||
					license.HwId.Equals("0", StringComparison.CurrentCultureIgnoreCase) ||
					IsModulePresent(21009107);
			}
		}

		/// <summary>
		/// Modules that already hold any connection, remote or local, are reused. If all of them
		/// do, Success is returned with no server call. For example, modules {1,2,3} with a
		/// connection held for 2 send a request only for 1 and 3. A non-null server response is
		/// returned as it is, even if it is not Success. Only a null response, from an exception,
		/// falls back to local checks.
		/// </summary>
		public GetConnectionsResponse GetSingularConnections(params int[] moduleIds) {
			if (moduleIds == null) throw new ArgumentNullException("moduleIds");
			if (moduleIds.Length == 0) throw new ArgumentException("Module ids sequence is empty.", "moduleIds");

			Func<IEnumerable<int>, string> getModuleIdsString =
				ids => string.Join(", ", ids.Select(id => id.ToString()));

			using (var upgradeable = licenseLock.GetUpgradeableReadLock()) {
				var existing = moduleIds.Join(GetObtainedConnections(), id => id, info => info.ModuleId, (id, info) => id).ToList();
				if (existing.Count == moduleIds.Length) {
					Log.DebugFormat("Using existing connections for modules {0}", getModuleIdsString(moduleIds));
					return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
				}

				var notExisting = moduleIds.Except(existing).ToList();
				if (existing.Count == 0) {
					Log.DebugFormat("Acquiring new connections for modules {0}", getModuleIdsString(notExisting));
				}
				else {
					Log.DebugFormat("Acquiring new connections for modules {0}, using existing connections for module {1}",
							getModuleIdsString(notExisting), getModuleIdsString(existing));
				}

				using (var upgrade = licenseLock.GetWriteLock()) {
					// ID клиента/подключения будет сгенерирован на сервере.
					var request = notExisting.Select(id => Tuples.Pair(requestedConnections.GetRequestedOrRequestNew(id), id)).ToArray();
					SaveRequestedConnections();

					// Пробуем выделить новые подключения на сервере.
					var response = TryCreateRemoteConnections(request);
					if ((response != null) && (response.Status == GetConnectionsResponse.ResponseStatus.Success)) {
						foreach (var id in notExisting) {
							requestedConnections.ResetRequested(id);
						}
						SaveRequestedConnections();
					}

					// Если на сервере не получилось, пробуем выделить локально.
					return response ?? CreateLocalConnections(request);
				}
			}
		}

		// SVT НЕ вызывает этот метод - только SAPI!
		public GetConnectionsResponse GetPluralConnection(int moduleId, Guid clientId) {
			using (var upgradeable = licenseLock.GetUpgradeableReadLock()) {
				int existingModuleId;
				if (localObtainedConnections.TryGetValue(clientId, out existingModuleId) && existingModuleId == moduleId) {
					Log.DebugFormat("Using existing local connection for module {0} and client {1}", moduleId, clientId);
					return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
				}

				var existingConnection = obtainedConnectionsFromMainService.TryGet(moduleId, clientId);
				if (existingConnection != null) {
					Log.DebugFormat("Using existing connection for module {0} and client {1}", moduleId, clientId);
					return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
				}

				Log.DebugFormat("Acquiring new connection for module {0} and client {1}", moduleId, clientId);
				using (var upgrade = licenseLock.GetWriteLock()) {
					var request = new [] {Tuples.Pair(clientId, moduleId)};
					return TryCreateRemoteConnections(request) ?? CreateLocalConnections(request);
				}
			}
		}

		/// <summary>
		/// On Success, every requested pair is recorded as an obtained connection, with Second as
		/// module and First as id, and the list is saved. Any status is returned as it is. Null
		/// means the call threw. A BrarovoException or one wrapping a WebException is logged as a
		/// warning, and anything else as an error.
		/// </summary>
		private GetConnectionsResponse TryCreateRemoteConnections(ICollection<Pair<Guid, int>> requests) {
			try {
				var response = mainService.GetConnections(requests);
				Log.DebugFormat("Connection obtained from remote service: {0}", response);
				if (response.Status == GetConnectionsResponse.ResponseStatus.Success) {
					obtainedConnectionsFromMainService.AddRange(requests.Select(x => new ObtainedConnection(x.Second, x.First)));
					SaveObtainedConnection();

					Log.DebugFormat("Saved to local cache. New state: {0}", GetObtainedConnections());
				}
				return response;
			}
			catch (BrarovoException ex) {
				Log.WarnFormat("Remote call failed ({0}). Try get from local.", ex.Message);
				return null;
			}
			catch (Exception ex) {
				if (ex.InnerException is System.Net.WebException) {
					Log.WarnFormat("Remote call failed ({0}). Try get from local.", ex.Message);
				}
				else {
					Log.Error("Remote call failed. Try get from local.", ex);
				}
				return null;
			}
		}

		/// <summary>
		/// Sums ConnectionsCount over the items whose From to To range contains checkOnDate, both
		/// ends inclusive, with null bounds open. For example, an open item of 5 plus an item of 3
		/// whose To has passed gives 5. A module without the restriction gets 0, so local requests
		/// for it are refused as Exceeded.
		/// </summary>
		public int GetMaxAllowedConnections(int moduleId, DateTime checkOnDate) {
			Restriction restriction;
			if (!license.TryGetRestriction(moduleId, RestrictionId.ConnectionsAndExpirations, out restriction)) {
				return 0;
			}

			return ((ConnectionsAndExpirations) restriction.Threshold).List
				.Where(cae => ((cae.From == null) || (cae.From <= checkOnDate)) && ((cae.To == null) || (cae.To >= checkOnDate)))
				.Sum(cae => cae.ConnectionsCount);
		}

		/// <summary>
		/// Runs three checks in order, and the first failing module decides the response:
		/// unlicensed, then expired, then over the connection limit. Only when all pass is each
		/// pair stored in localObtainedConnections, keyed by its Guid.
		/// </summary>
		private GetConnectionsResponse CreateLocalConnections(ICollection<Pair<Guid, int>> requests) {
			DateTime now = DateTime.Now;

			// The cast to int? makes FirstOrDefault return null when nothing matches, so a module
			// id of 0 is not mistaken for "none".
			Func<Func<int, bool>, int?> getFirstModuleId = filter =>
				requests.Select(p => p.Second).Where(filter).Cast<int?>().FirstOrDefault();

			// Проверка лицензирования модулей.
			int? unlicensedModuleId = getFirstModuleId(moduleId => !license.IsModulePresent(moduleId));
			if (unlicensedModuleId != null) {
				Log.Warn("Can't get connection. Module not licensed: " + unlicensedModuleId.Value);
				return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Unlicensed, unlicensedModuleId.Value);
			}

			// Проверка срока действия модулей.
			int? expiredModuleId = getFirstModuleId(moduleId => GetModuleExpireDateTime(moduleId) == null);
			if (expiredModuleId != null) {
				Log.Warn("Can't get connection. Module expired: " + expiredModuleId.Value);
				return new GetConnectionsResponse(
					GetConnectionsResponse.ResponseStatus.Expired, expiredModuleId.Value);
			}

			// Проверка ограничений на максимальное число подключений.
			var requestedModules = requests.Select(p => p.Second).Distinct();
			foreach (var moduleId in requestedModules) {
				int maxConnections = GetMaxAllowedConnections(moduleId, now);
				// A missing CurrentConnections state counts as 0. For example, a limit of 5 with a
				// state of 5 gives Exceeded, and a state of 4 passes.
				if (restrictionsState.GetStateSafe(moduleId, RestrictionId.CurrentConnections, 0) >= maxConnections) {
					Log.Warn(string.Format("Can't get connection for module '{0}'. Connection limit ({1}) is exceeded.", moduleId, maxConnections));
					return new GetConnectionsResponse(
						GetConnectionsResponse.ResponseStatus.Exceeded, moduleId);
				}
			}

			// Отдаем локальное подключение.
			foreach (var request in requests) {
				localObtainedConnections[request.First] = request.Second;
			}
			return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
		}

		// Вызывать в lock-е!
		private void ReleaseRemoteConnections(params Guid[] connectionIds) {
			if (connectionIds == null) throw new ArgumentNullException("connectionIds");
			if (connectionIds.Length == 0) throw new ArgumentException("Connection ids is empty.", "connectionIds");
			Log.DebugFormat("Try release connections {0}", String.Join(", ", connectionIds.Select(c => c.ToString())));

			var existingConnections = connectionIds.Select(obtainedConnectionsFromMainService.TryGet).Where(obtainedConnection => obtainedConnection != null).ToList();

			if (existingConnections.Count == 0) {
				return;
			}

			Log.DebugFormat("Existing connections: {0}", DumpConnections(existingConnections));

			Log.Debug("Release remote..");
			mainService.ReleaseConnections(existingConnections.Select(c => c.ConnectionId).ToArray());

			Log.Debug("Remove from local cache..");
			obtainedConnectionsFromMainService.RemoveRange(existingConnections);
			SaveObtainedConnection();
			Log.DebugFormat("New obtained connections state: {0}", GetObtainedConnections());
		}

		/// <summary>
		/// A local id is removed without a remote call. An id unknown to both lists still returns
		/// true, because the remote release returns silently.
		/// </summary>
		public bool TryReleaseConnection(Guid connectionId) {
			using (licenseLock.GetWriteLock()) {
				if (localObtainedConnections.ContainsKey(connectionId)) {
					localObtainedConnections.Remove(connectionId);
					Log.DebugFormat("Released local connection {0}", connectionId);
					return true;
				}
				try {
					ReleaseRemoteConnections(connectionId);
					return true;
				}
				catch (BrarovoException ex) {
					Log.WarnFormat("Can not release connections. {0}", ex.Message);
					return false;
				}
				catch (Exception ex) {
					if (ex.InnerException is System.Net.WebException) {
						Log.WarnFormat("Can not release connections. {0}", ex.InnerException.Message);
					}
					else {
						Log.Error("Can not release connections.", ex);
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Local connections for the listed modules are removed first, and those modules are
		/// dropped from the remote step even if they also hold remote connections. For example,
		/// modules {1,2} with a local connection for 1 leave only 2 for remote release. Remote
		/// connections are found per module through TryGet.
		/// </summary>
		public bool TryReleaseConnections(params int[] moduleIds) {
			if (moduleIds == null) throw new ArgumentNullException("moduleIds");
			if (moduleIds.Length == 0) throw new ArgumentException("Module ids sequence is empty.", "moduleIds");

			using (licenseLock.GetWriteLock()) {
				var releasedLocalConnections = moduleIds.Join(localObtainedConnections, id => id, pair => pair.Value, (id, pair) => pair).ToList();
				if (releasedLocalConnections.Count > 0) {
					foreach (var pair in releasedLocalConnections) {
						localObtainedConnections.Remove(pair.Key);
					}

					moduleIds = moduleIds.Except(releasedLocalConnections.Select(pair => pair.Value)).ToArray();

					Log.DebugFormat("Release local connections {0}", String.Join(", ", releasedLocalConnections.Select(x => x.ToString())));

					if (moduleIds.Length == 0) return true;
				}

				try {
					var connections = moduleIds.Select(obtainedConnectionsFromMainService.TryGet).Where(obtainedConnection => obtainedConnection != null).Select(obtainedConnection => obtainedConnection.ConnectionId).ToArray();

					if (connections.Length == 0) {
						return true;
					}

					ReleaseRemoteConnections(connections);
					return true;
				}
				catch (BrarovoException ex) {
					Log.WarnFormat("Can not release connections. {0}", ex.Message);
					return false;
				}
				catch (Exception ex) {
					if (ex.InnerException is System.Net.WebException) {
						Log.WarnFormat("Can not release connections. {0}", ex.InnerException.Message);
					}
					else {
						Log.Error("Can not release connections.", ex);
					}
					return false;
				}
			}
		}

		/// <summary>
		/// All local connections are cleared even if the remote release later fails. In that case
		/// the remote cache is kept and the error is only logged.
		/// </summary>
		public void TryReleaseObtainedConnections() {
			using (licenseLock.GetWriteLock()) {
				localObtainedConnections.Clear();
				try {
					var connections = obtainedConnectionsFromMainService.GetConnections().ToArray();
					if (connections.Length == 0) {
						return;
					}
					ReleaseRemoteConnections(connections.Select(info => info.ConnectionId).ToArray());
				}
				catch (BrarovoException ex) {
					Log.WarnFormat("Can not release connections. {0}", ex.Message);
				}
				catch (Exception ex) {
					if (ex.InnerException is System.Net.WebException) {
						Log.WarnFormat("Can not release connections. {0}", ex.InnerException.Message);
					}
					else {
						Log.Error("Can not release connections.", ex);
					}
				}
			}
		}

		/// <summary>
		/// Removes entries from the caches only and never calls the main service. Remote entries
		/// must match both module and id. Only the remote list is saved, and only when something
		/// was removed from it.
		/// </summary>
		public void DeleteObtainedConnections(ConnectionInfo[] connections) {
			if (connections == null) throw new ArgumentNullException("connections");
			if (connections.Length == 0) throw new ArgumentException("Connection ids is empty.", "connections");

			using (licenseLock.GetWriteLock()) {
				// удаление из локальных подключений
				foreach (var connection in connections.Where(connection => connection.IsLocal)) {
					localObtainedConnections.Remove(connection.ConnectionId);
				}

				// удаление из удаленных подключений
				var obtainedConnectionsToRemove =
					connections.Where(connection => !connection.IsLocal)
						.Select(pair => obtainedConnectionsFromMainService.TryGet(pair.ModuleId, pair.ConnectionId))
						.Where(existingConnection => existingConnection != null)
						.ToList();
				if (obtainedConnectionsToRemove.Count == 0) {
					return;
				}

				Log.Debug("Remove from local cache..");
				obtainedConnectionsFromMainService.RemoveRange(obtainedConnectionsToRemove);
				SaveObtainedConnection();
			}
		}

		/// <summary>
		/// A local entry overwrites any module already stored for its id. A remote entry is added
		/// only if the same module and id are not already cached, and the list is saved only when
		/// something new was added.
		/// </summary>
		public void AddObtainedConnections(ConnectionInfo[] connections) {
			if (connections == null) throw new ArgumentNullException("connections");
			if (connections.Length == 0) throw new ArgumentException("Connection ids is empty.", "connections");

			using (licenseLock.GetWriteLock()) {
				// добавление в список локальных подключений
				foreach (var connection in connections.Where(connection => connection.IsLocal)) {
					localObtainedConnections[connection.ConnectionId] = connection.ModuleId;
				}

				// добавление в список удаленных подключений
				var obtainedConnectionsToAdd =
					connections.Where(connection => !connection.IsLocal)
						.Where(
							connection =>
								obtainedConnectionsFromMainService.TryGet(connection.ModuleId, connection.ConnectionId) == null)
						.Select(connection => new ObtainedConnection(connection.ModuleId, connection.ConnectionId))
						.ToList();
				if (obtainedConnectionsToAdd.Count == 0) {
					return;
				}
				obtainedConnectionsFromMainService.AddRange(obtainedConnectionsToAdd);
				SaveObtainedConnection();
			}
		}

		/// <summary>
		/// Starts as true, so any exception from the main service leaves the connection reported as
		/// valid.
		/// </summary>
		public bool IsValidConnectionIdForModule(int moduleId, Guid connectionId) {
			var result = true;
			try {
				Log.DebugFormat("Try check connection on main service. ConnectionId={0} ModuleId={1}",
					connectionId, moduleId);
				result = mainService.IsValidConnectionIdForModule(moduleId, connectionId);
			}
			catch (Exception ex) {
				Log.Error("Check failed.", ex);
			}
			Log.DebugFormat("Connection is valid: {0}", result);
			return result;
		}

		/// <summary>
		/// Returns a snapshot with remote connections first, marked IsLocal false, followed by
		/// local ones, marked IsLocal true.
		/// </summary>
		public ConnectionInfo[] GetObtainedConnections() {
			using (licenseLock.GetReadLock()) {
				return
					obtainedConnectionsFromMainService.GetConnections().Select(
						obtainedConnection =>
							new ConnectionInfo(obtainedConnection.ModuleId, obtainedConnection.ConnectionId, false)).Concat(localObtainedConnections.Select(x => new ConnectionInfo(x.Value, x.Key, true))).ToArray();
			}
		}

		/// <summary>
		/// Saves the changed restrictions and sets RestrictionsStateHash to 0. The stored hash then
		/// no longer equals the hash that came with the last received state.
		/// </summary>
		private void SetRestrictionLocal(int moduleId, RestrictionId restrictionId, object value) {
			using (licenseLock.GetWriteLock()) {
				Log.DebugFormat("Set local restriction and reset hash. [{0}, {1}]={2}", moduleId, restrictionId, value);
				restrictionsState.PutState(moduleId, restrictionId, value);
				informationAccessor.Save(restrictionsState);
				serviceState.RestrictionsStateHash = 0;
				informationAccessor.Save(serviceState);
			}
		}

		private void SetModuleExpiredLocal(int moduleId, DateTime value) {
			SetRestrictionLocal(moduleId, RestrictionId.ExpireDate, value);
		}

		private void SaveObtainedConnection() {
			informationAccessor.Save(obtainedConnectionsFromMainService);
		}

		private void SaveRequestedConnections() {
			informationAccessor.Save(requestedConnections);
		}

		/// <summary>
		/// Shows remote connections in the same form as ConnectionInfo, with no Local mark.
		/// </summary>
		private string DumpConnections(IEnumerable<ObtainedConnection> connections) {
			return DumpConnections(connections.Select((obtainedConnection) => new ConnectionInfo(obtainedConnection.ModuleId, obtainedConnection.ConnectionId, false)));
		}

		/// <summary>
		/// Formats each connection as "(module, id)", adding ", Local" for local ones, and joins
		/// them with commas.
		/// </summary>
		private string DumpConnections(IEnumerable<ConnectionInfo> connections) {
			return string.Join(", ", connections.Select((c) => string.Format("({0}, {1}{2})", c.ModuleId, c.ConnectionId, c.IsLocal ? ", Local" : string.Empty)));
		}
	}
}
