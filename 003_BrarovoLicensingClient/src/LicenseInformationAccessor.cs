/*
 * Saves and loads objects as DataContract XML files named after their type, one file per type in a
 * single folder, and clones objects by a round trip through memory. Every serializer is built with
 * the registered entity types as known types, so stored objects may hold them. Load reports a
 * missing file as false rather than throwing.
 */
using System.IO;
using System.Runtime.Serialization;

using Brarovo.Framework.Data;

namespace Brarovo.Licensing.Client
{
    /// <summary>
    /// Keeps each stored type in a file of its own in one folder, written as DataContract XML.
    /// </summary>
    internal sealed class LicenseInformationAccessor : ILicenseInformationAccessor
    {
        private readonly string folder;

        public LicenseInformationAccessor(string folder)
        {
            this.folder = folder;
        }

        public bool Load<T>(out T obj)
        {
            var path = GetPath<T>();
            if (!File.Exists(path))
            {
                obj = default(T);
                return false;
            }

            using (var stream = File.OpenRead(path))
            {
                // A file that exists but cannot be read as this type makes ReadObject throw,
                // instead of returning false.
                obj = (T) CreateSerializer<T>().ReadObject(stream);
            }
            return true;
        }

        public void Save<T>(T obj)
        {
            // Creating the folder on every save lets the first save work in a fresh location, and
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            using (var stream = File.Create(GetPath<T>()))
            {
                CreateSerializer<T>().WriteObject(stream, obj);
            }
        }

        /// <summary>
        /// Deep copy through a serialization round trip.
        /// </summary>
        public static T Clone<T>(T obj)
        {
            var serializer = CreateSerializer<T>();
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                stream.Position = 0;
                return (T) serializer.ReadObject(stream);
            }
        }

        private string GetPath<T>()
        {
            // Only the short type name is used, so two types with the same name in different
            // namespaces share one file.
            return Path.Combine(folder, typeof(T).Name + ".xml");
        }

        private static DataContractSerializer CreateSerializer<T>()
        {
            return new DataContractSerializer(typeof(T), EntitiesRegistryBase.RegisteredTypes);
        }
    }
}
