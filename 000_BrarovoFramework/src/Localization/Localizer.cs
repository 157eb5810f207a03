using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Brarovo.Framework.Localization
{
    /// <summary>
    /// Reads localized strings from a resource set embedded in an assembly, in the current UI
    /// culture.
    /// </summary>
    public sealed class Localizer
    {
        private readonly ResourceManager resourceManager;

        private Localizer(ResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
        }

        /// <summary>
        /// resourceFileName names the resx the strings are kept in; baseName is the manifest name
        /// it is embedded under.
        /// </summary>
        public static Localizer Create(string resourceFileName, string baseName, Assembly assembly)
        {
            return new Localizer(new ResourceManager(baseName, assembly));
        }

        public string GetStringFromResources(string key)
        {
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
