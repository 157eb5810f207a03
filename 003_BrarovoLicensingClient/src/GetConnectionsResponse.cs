/*
 * Holds the outcome of a connection request and, when the two-argument constructor is used, the
 * module it concerns; ToString prints both.
 */
namespace Brarovo.Licensing.Client
{
    /// <summary>
    /// Answer to a connection request; a refusal names the module it failed on.
    /// </summary>
    public sealed class GetConnectionsResponse
    {
        public enum ResponseStatus
        {
            Success,
            Unlicensed,
            Expired,
            Exceeded
        }

        public GetConnectionsResponse(ResponseStatus status)
        {
            Status = status;
        }

        public GetConnectionsResponse(ResponseStatus status, int moduleId)
            : this(status)
        {
            ModuleId = moduleId;
        }

        public ResponseStatus Status { get; private set; }

        /// <summary>
        /// This is null when the status-only constructor is used.
        /// </summary>
        public int? ModuleId { get; private set; }

        public override string ToString()
        {
            // For example, Exceeded with module 5 prints "Exceeded (module 5)"; without a module,
            // only the status name is printed.
            return ModuleId.HasValue ? string.Format("{0} (module {1})", Status, ModuleId) : Status.ToString();
        }
    }
}
