/*
 * Message carrying soft key function assignments as a map from group to a map from key index to
 * function id. The main constructor deep-copies the incoming maps, GetNonNullFunctionIdDictionary
 * patches null inner maps in place, and ToString prints one line per assignment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.NetworkTypes.SoftKeysAssignerArgs
{
    [DataContract]
    [ProtoContract]
    public class SoftKeyFunctionAssignmentsValueEventArgs : ValueEventArgs

    {
        [DataMember]
        [ProtoMember(1)]
        public Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> FunctionIdDictionary { get; set; }

        /// <summary>
        /// False because the nested dictionaries can be changed through the public property.
        /// </summary>
        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }

        /// <summary>
        /// Builds new outer and inner dictionaries and a new NetworkFunctionId for each value,
        /// passing its Location, so later edits to the caller's maps do not reach this object; a
        /// null outer or inner map throws NullReferenceException in the foreach.
        /// </summary>
        public SoftKeyFunctionAssignmentsValueEventArgs(Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> funcIdDictionary)
        {
            FunctionIdDictionary = new Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>>();
            foreach (KeyValuePair<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> x in funcIdDictionary)
            {
                Dictionary<int, NetworkFunctionId> buttonDictionary = new Dictionary<int, NetworkFunctionId>();
                foreach (KeyValuePair<int, NetworkFunctionId> y in x.Value)
                {
                    buttonDictionary[y.Key] = new NetworkFunctionId(y.Value, location: y.Value.Location);
                }
                FunctionIdDictionary.Add(x.Key, buttonDictionary);
            }

        }

        //for protoBuf
        public SoftKeyFunctionAssignmentsValueEventArgs()
        {
            FunctionIdDictionary = new Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>>();
        }

        public Dictionary<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> GetNonNullFunctionIdDictionary()
        {
            // One empty dictionary is shared by every group that was null, so an entry added to
            // one such group appears in all of them.
            Dictionary<int, NetworkFunctionId> nullDictionary = new Dictionary<int, NetworkFunctionId>();
            // The keys are copied with ToList first so the loop never enumerates the dictionary it
            // writes to.
            foreach (SoftKeyGroupId group in FunctionIdDictionary.Keys.ToList())
            {
                if (FunctionIdDictionary[group] == null)
                {
                    FunctionIdDictionary[group] = nullDictionary;
                }
            }
            // Returns the same dictionary object as FunctionIdDictionary, changed in place, not a
            // copy.
            return FunctionIdDictionary;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (KeyValuePair<SoftKeyGroupId, Dictionary<int, NetworkFunctionId>> outerKey in FunctionIdDictionary)
            {
                // Expects every inner map to be non-null; each assignment becomes a line such as
                // "G:3 => F" for group G, index 3 and function F.
                foreach (KeyValuePair<int, NetworkFunctionId> innerKey in FunctionIdDictionary[outerKey.Key])
                {
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, string.Format("{0}:{1} => {2}\n", outerKey.Key, innerKey.Key, innerKey.Value));
                }
            }
            return sb.ToString();
        }
    }

}
