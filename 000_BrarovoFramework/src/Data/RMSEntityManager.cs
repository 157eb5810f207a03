using Brarovo.Framework.Data;

namespace Brarovo.Data
{
    /// <summary>
    /// Entity manager whose entities are cached in a file.
    /// </summary>
    public class RMSEntityManager : EntityManager
    {
        public RMSEntityManager(string cacheFilePath)
        {
            CacheFilePath = cacheFilePath;
        }

        public string CacheFilePath { get; private set; }
    }
}
