/*
 * Deletes the entity cache file by giving the application's restart routine a warning text from
 * resources, a callback that removes the file, and a true flag.
 */
using System.IO;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.UI.Common.Managers;
using Brarovo.UI.Properties;

namespace Brarovo.UI
{
    public class EntitiesCacheCleaner
    {
        public void Clear()
        {
            // CacheFilePath is read from RMSEntityManager, so a manager of any other type, or a
            // null INSTANCE, raises BrarovoException before Restart is reached.
            RMSEntityManager entityManager = EntityManager.INSTANCE as RMSEntityManager;
            if (entityManager == null)
            {
                throw new BrarovoException("Incorrect entity manager. Unable to delete entities cache.");
            }

            AppManager.Instance.Restart(Resources.SystemSettingsClearCacheWarning, () =>
                                                                                       {
                                                                                           // The lambda reads CacheFilePath when it runs, not
                                                                                           // when Clear is called. The existence check keeps
                                                                                           // File.Delete from being called when no cache file
                                                                                           // exists.
                                                                                           if (File.Exists(entityManager.CacheFilePath))
                                                                                           {
                                                                                               File.Delete(entityManager.CacheFilePath);
                                                                                           }
                                                                                       }, true);
        }
    }
}
