/*
 * Contract for persisting an object: Load reports success, Save stores.
 */
namespace Brarovo.Licensing.Client
{
    public interface ILicenseInformationAccessor
    {
        bool Load<T>(out T obj);

        void Save<T>(T obj);
    }
}
