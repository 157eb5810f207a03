using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Framework.Data
{
    /// <summary>
    /// Registry of the entity types that serialized data may hold, each under its name.
    /// </summary>
    public abstract class EntitiesRegistryBase
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>
        /// Registers the type under the name; a second type under the same name replaces the first.
        /// </summary>
        public static void AddType(Type type, string name)
        {
            lock (types)
            {
                types[name] = type;
            }
        }

        public static IEnumerable<Type> RegisteredTypes
        {
            get
            {
                lock (types)
                {
                    return types.Values.ToList();
                }
            }
        }
    }
}
