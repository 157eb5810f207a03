using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Text;
using Brarovo.Framework.Common;
using Brarovo.Framework.Src.Common.Helpers;
using Brarovo.Licensing.Core.Properties;
using Brarovo.Licensing.Core.Restrictions;
using System.Linq;


namespace Brarovo.Licensing.Core
{
    /// <summary>
    /// Лицензия
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(HashSet<int>))]
    public sealed class License
    {
        /// <summary>
        /// Версия формата лицензии
        /// </summary>
        public int Version
        {
            get
            {
                return version;
            }
        }

        /// <summary>
        /// Id лицензии
        /// </summary>
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// The initializer does not run when DataContractSerializer deserializes, so a loaded
        /// licence carries the format version it was written with.
        /// </summary>
        [DataMember] private readonly int version = 4;

        /// <summary>
        /// Each new licence gets a fresh id; deserialization replaces it with the stored one.
        /// </summary>
        [DataMember]
        private Guid id = Guid.NewGuid();

        [DataMember]
        private string hwId;

        [DataMember]
        private string description;

        [DataMember]
        private string companyName;

        [DataMember]
        private Guid organizationId;

        [DataMember]
        private int? crmOrganizationId;

        [DataMember]
        private string serialNumber;

        [DataMember]
        private DateTime generated;

        [DataMember]
        private DateTime expiration;

        /// <summary>
        /// Hardware Id, с которой разрешен запуск
        /// </summary>
        public string HwId
        {
            get
            {
                return hwId;
            }
        }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// Имя компании
        /// </summary>
        public string CompanyName
        {
            get
            {
                return companyName;
            }
        }

        /// <summary>
        /// Id организации GUID
        /// </summary>
        public Guid OrganizationId
        {
            get
            {
                return organizationId;
            }
        }
        
        /// <summary>
        /// Id организации Int
        /// </summary>
        public int? CrmOrganizationId
        {
            get
            {
                return crmOrganizationId;
            }
        }
        
        /// <summary>
        /// SerialNumber обновителя организации для которой действует лицензия
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }
        
        /// <summary>
        /// Время создания лицензии
        /// </summary>
        public DateTime Generated
        {
            get
            {
                return generated;
            }
        }

        /// <summary>
        /// Время истечения действия файла лицензии
        /// </summary>
        public DateTime Expiration
        {
            get
            {
                return expiration;
            }
        }

        /// <summary>
        /// Возвращает имя модуля по id. Если в лицензии в поле ModuleNames нет строки для модуля,
        /// возвращает id модуля в виде строки (то же, что ObjectToString)
        /// </summary>
        /// <param name="moduleId"></param>
        public string GetOrDefaultModuleName(int moduleId)
        {
            return moduleNames.GetOrDefault(moduleId, moduleId.ToString());
        }

        /// <summary>
        /// Возвращает IEnumerable<Pair<int, string>>, отображающий описания модулей и реальные id, к которым они относятся
        /// </summary>
        public IEnumerable<Pair<int, string>> GetModuleNames()
        {
            foreach (var moduleName in moduleNames)
            {
                yield return new Pair<int, string>(moduleName.Key, moduleName.Value);
            }
        }

        /// <summary>
        /// Возвращает коллекцию Id модулей, для которых есть ограничения
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<int> GetModuleIds()
        {
            return restrictionsByModule.Keys.ToList().AsReadOnly();
        }

        /// <summary>
        /// Get the restrictions for the module
        /// </summary>
        public ReadOnlyCollection<KeyValuePair<RestrictionId, Restriction>> GetModuleRestrictions(int moduleId)
        {
            // Throws KeyNotFoundException for a module not in the licence; check IsModulePresent
            // first.
            return restrictionsByModule[moduleId].ToList().AsReadOnly();
        }

        /// <summary>
        /// Returns true, if the module present in license
        /// </summary>
        public bool IsModulePresent(int moduleId)
        {
            return restrictionsByModule.ContainsKey(moduleId);
        }

        /// <summary>
        /// Возвращает список разрешенных системных тэгов для модуля
        /// в текущий момент времени с учетом датированных ограничений.
        /// </summary>
        public HashSet<string> GetModuleTagsAllowed(int moduleId)
        {
            Restriction restriction;
            // A missing module or missing ConnectionsAndExpirations restriction returns null,
            // which IsModuleTagAllowed treats as "every tag allowed".
            TryGetRestriction(moduleId, RestrictionId.ConnectionsAndExpirations, out restriction);

            if (restriction == null)
            {
                return null;
            }

            var tagSet = new HashSet<string>();

            // The cast assumes this restriction's Threshold is always a ConnectionsAndExpirations;
            // any other type throws InvalidCastException.
            foreach (ConnectionsAndExpirationsRestriction element in ((ConnectionsAndExpirations)restriction.Threshold).List)
            {
                // Only periods that are valid right now contribute tags, so the result changes
                // over time without the licence changing.
                if (element.IsValidForDate(DateTime.Now))
                {
                    ReadOnlyCollection<string> tagsList = element.GetTagsCollection();

                    // A valid period with no tag dictionary means unrestricted tags, so the whole
                    // method returns null even if other periods listed tags.
                    if (tagsList == null)
                    {
                        return null;
                    }

                    tagSet.AddRange(tagsList);
                }
            }

            // An empty set here means no valid period listed any tag, so every tag is refused,
            // which is the opposite of null.
            return tagSet;
        }

        public bool IsFeatureEnabled(int index, bool defaultValue)
        {
            // Computed lazily on first call and cached in the serialized fields; after that the
            // licence restrictions are not read again.
            PopulateFeatureAllowances();
            // When the licence has no usable regional-features data, the caller's default decides
            // instead of the bit mask.
            if (failedToGetRegionalFeatures)
                return defaultValue;
            return allowedFeaturesIndexes.Contains(index);
        }

        /// <summary>
        /// These cached feature fields are DataMembers, so a serialized licence can carry an
        /// already computed feature set.
        /// </summary>
        [DataMember] private ISet<int> allowedFeaturesIndexes;
        [DataMember] private bool failedToGetRegionalFeatures;

        public void PopulateFeatureAllowances()
        {
            // A non-null set means the work is already done. A failed attempt leaves the set null,
            // so the lookup is repeated on each call.
            if (allowedFeaturesIndexes != null)
                return;

            ModuleRestrictions regionalFeaturesModule;
            if (!restrictionsByModule.TryGetValue(ModuleId.RegionalFeatures, out regionalFeaturesModule))
            {
                failedToGetRegionalFeatures = true;
                return;
            }

            Restriction regionalFeaturesRestriction;
            if (!regionalFeaturesModule.TryGetValue(RestrictionId.Edition, out regionalFeaturesRestriction))
            {
                failedToGetRegionalFeatures = true;
                return;
            }
            if (regionalFeaturesRestriction.Threshold == null)
            {
                failedToGetRegionalFeatures = true;
                return;
            }
            
            // The bits come from the Edition restriction of the RegionalFeatures module, read as a
            // hex string, not as the boolean full/vending flag.
            allowedFeaturesIndexes = new HashSet<int>();

            // The bit array is reversed before indexing, so feature index i is the position after
            // reversal. For example, hex "1" with the order flipped puts its set bit at the other
            // end of the array.
            var regionalFeatures = BitArrayHelper.Reverse(HexStringHelper.ConvertHexToBitArray(regionalFeaturesRestriction.Threshold.ToString()));
            for (int i = 0; i < regionalFeatures.Count; i++)
            {
                if (regionalFeatures[i])
                    allowedFeaturesIndexes.Add(i);
            }
        }

        /// <summary>
        /// Проверяет, что данный модуль имеет право на использование данного системного тэга.
        /// </summary>
        public bool IsModuleTagAllowed(int moduleId, string tag)
        {
            HashSet<string> tagSet = GetModuleTagsAllowed(moduleId);

            // null comes from GetModuleTagsAllowed when there is no restriction or tags are
            // unrestricted; both allow the tag.
            if (tagSet == null)
            {
                // Можно было выдать привилегию неограничения тэгов.
                return true;
            }

            return tagSet.Contains(tag);
        }

        /// <summary>
        /// Пытается получить ограничение по id модуля и типу ограничения.
        /// </summary>
        public bool TryGetRestriction(int moduleId, RestrictionId restrictionId, out Restriction restriction)
        {
            restriction = null;
            ModuleRestrictions moduleRestrictions;
            // Short-circuit keeps restriction null when the module is absent, so callers can test
            // either the result or the out value.
            return restrictionsByModule.TryGetValue(moduleId, out moduleRestrictions) && moduleRestrictions.TryGetValue(restrictionId, out restriction);
        }

        /// <summary>
        /// Checks, that license has restriction
        /// </summary>
        public bool IsRestrictionPresent(int moduleId, RestrictionId restrictionId)
        {
            Restriction restriction;
            return TryGetRestriction(moduleId, restrictionId, out restriction);
        }

        /// <summary>
        /// Выдает список всех ограничений лицензии.
        /// </summary>
        public IEnumerable<Pair<int, Restriction>> GetAllRestrictions()
        {
            foreach (KeyValuePair<int, ModuleRestrictions> module in restrictionsByModule)
            {
                foreach (KeyValuePair<RestrictionId, Restriction> restriction in module.Value)
                {
                    yield return new Pair<int, Restriction>(module.Key, restriction.Value);
                }
            }
        }

        /// <summary>
        /// Перевод в строку объекта Restriction.Threshold
        /// </summary>
        /// <param name="threshold">Поле Restriction.Threshold</param>
        /// <returns>Строковое представление Restriction.Threshold</returns>
        private static string ObjectToString(object threshold)
        {
            // Если ничего не задано в threshold
            if (threshold == null)
            {
                return string.Empty;
            }

            // Если val - DateTime
            if (threshold is DateTime)
            {
                return ((DateTime) threshold).ToShortDateString();
            }

            // Если val - ConnectionsAndExpirations (в расшифровке последних не отображается тэг ограничения) 
            var thresholdCE = threshold as ConnectionsAndExpirations;
            if (thresholdCE != null)
            {
                StringBuilder stringBuilder = new StringBuilder();

                foreach (ConnectionsAndExpirationsRestriction element in thresholdCE.List)
                {
                    if (stringBuilder.Length > 0)
                    {
                        // Continuation lines are indented 28 spaces, two more than the 26-wide
                        // label column plus ": " used by ToString, so periods line up under the
                        // first one.
                        stringBuilder.Append(' ', 28);
                    }

                    // "{0, 3}" right-aligns the connection count in three characters; an open
                    // bound prints as "...".
                    stringBuilder.AppendFormat("{0, 3} ({1} {2} {3} {4}){5}",
                        element.ConnectionsCount,
                        Resources.RestrictionConnectionsAndExpirations_From,
                        element.From.HasValue ? element.From.Value.ToString("d") : "...",
                        Resources.RestrictionConnectionsAndExpirations_To,
                        element.To.HasValue ? element.To.Value.ToString("d") : "...",
                        Environment.NewLine);
                }

                // An empty list yields an empty string; otherwise the trailing Environment.NewLine
                // is cut off.
                if (stringBuilder.Length < 2)
                {
                    return stringBuilder.ToString();
                }

                // Removes the trailing Environment.NewLine, whatever its length on this platform.
                return stringBuilder.Remove(stringBuilder.Length - Environment.NewLine.Length, Environment.NewLine.Length).ToString();
            }

            // любой другой случай
            return threshold.ToString();
        }

        /// <summary>
        /// перевод объекта полученной лицензии в вид удобный для прочтения, принимаемый файлом.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Lines end in "\r\n" explicitly so the file text is the same whatever
            // Environment.NewLine is. Label columns are 26 wide, or 24 after a two-space indent
            // for restrictions.
            sb.AppendLine(string.Format(Resources.LicenseTextHeader, Version));
            sb.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextCompany, CompanyName);
            sb.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextHardwareId, HwId);
            // A null CrmOrganizationId prints as an empty value after the label.
            sb.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseOrganizationId, CrmOrganizationId);
            if (!string.IsNullOrEmpty(Description))
            {
                sb.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextDescription, Description);
            }
            sb.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextGenerated, ObjectToString(Generated));
            sb.AppendLine();

            foreach (var moduleRestrictionPair in restrictionsByModule)
            {
                // Выводим имя модуля
                if (moduleNames != null && moduleNames.ContainsKey(moduleRestrictionPair.Key))
                {
                    sb.AppendLine(moduleNames[moduleRestrictionPair.Key]);
                }
                else
                {
                    // Имя модуля не задано в лицензии. Будет выведено имя по коду модуля
                    sb.AppendLine(ModuleId.GetName(moduleRestrictionPair.Key));
                }

                foreach (KeyValuePair<RestrictionId, Restriction> restriction in moduleRestrictionPair.Value)
                {
                    sb.AppendFormat("  {0,-24}: {1}\r\n", restriction.Key.GetName(), ObjectToString(restriction.Value.Threshold));
                }
            }
            return sb.ToString();
        }

        #region Для пошаблонной лицензии
        /// <summary>
        /// Both collections are serialized as part of the licence; module names are optional per
        /// module.
        /// </summary>
        [DataMember]
        private readonly Dictionary<int, string> moduleNames = new Dictionary<int, string>();
        [DataMember]
        private readonly RestrictionsByModules restrictionsByModule = new RestrictionsByModules();

        public License()
        {
        }
        #endregion
    }
}
