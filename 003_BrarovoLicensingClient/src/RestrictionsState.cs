/*
 * Holds restriction values keyed by module ID and restriction ID, either built from a server
 * dictionary or filled in by PutState, and serialized through a compact collection contract.
 * IsStatePresent and GetStateSafe read values by the same composite key, and GetStateSafe supplies
 * a default for absent entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.Licensing.Core;

namespace Brarovo.Licensing.Client
{
    [DataContract]
    public sealed class RestrictionsState
    {
        /// <summary>
        /// The short element names i, k and v and the empty namespace keep the serialized
        /// dictionary small.
        /// </summary>
        [CollectionDataContract(ItemName = "i", KeyName = "k", ValueName = "v", IsReference = false, Namespace = "",
            Name =  "States")]
        internal sealed class States : Dictionary<RestrictionKey, object> {}

        [DataMember]
        readonly States states = new States();

        internal RestrictionsState()
        {
        }

        public RestrictionsState(Dictionary<Pair, object> serverState)
        {
            foreach (var p in serverState)
            {
                // The key's First becomes the module ID and its Second the restriction ID; Add
                // throws if two entries convert to the same key.
                states.Add(new RestrictionKey((int)p.Key.First, (RestrictionId)p.Key.Second), p.Value);
            }
        }

        public bool IsStatePresent(int moduleId, RestrictionId restrictionId)
        {
            return states.ContainsKey(new RestrictionKey(moduleId, restrictionId));
        }

        public T GetStateSafe<T>(int moduleId, RestrictionId restrictionId, T defaultValue)
        {
            return (T) states.GetOrDefault(new RestrictionKey(moduleId, restrictionId), defaultValue);
        }

        public void PutState(int moduleId, RestrictionId restrictionId, object value)
        {
            // Indexer assignment overwrites an existing value instead of throwing.
            states[new RestrictionKey(moduleId, restrictionId)] = value;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var pair in states)
            {
                builder.AppendLine(string.Format("{0}={1}", pair.Key, pair.Value));
            }

            return builder.Length <= 0 ? "Empty" : builder.ToString();
        }
    }
}
