using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Brarovo.Framework.Data;

namespace Brarovo.Framework.Common.XmlSerialization
{
    public static class Serializer
    {
        /// <summary>
        /// Reads a DataContract XML document. With useRegisteredTypes the types added to
        /// EntitiesRegistryBase are known types, so members typed object or as a base can hold
        /// them; without it only the contract's own known types are read.
        /// </summary>
        public static T Deserialize<T>(string xml, bool useRegisteredTypes)
        {
            var serializer = useRegisteredTypes
                ? new DataContractSerializer(typeof(T), EntitiesRegistryBase.RegisteredTypes)
                : new DataContractSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T) serializer.ReadObject(reader);
            }
        }
    }
}
