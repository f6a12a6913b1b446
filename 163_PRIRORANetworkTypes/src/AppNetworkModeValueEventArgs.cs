/*
 * Serializable payload that pairs an application network mode with an optional connection index.
 */
using ProtoBuf;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
	public class AppNetworkModeValueEventArgs : ValueEventArgs
    {
		public AppNetworkModeValueEventArgs()
		{
		}

        [ProtoMember(1)]
        [DataMember]
        public AppNetworkMode Mode { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public int? ConnectionIndex { get; set; }

        /// <summary>
        /// Prints the mode, then the index formatted in invariant culture, or the text No
        /// connection index when the index is null.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} {1}", Mode, ConnectionIndex.HasValue ? ConnectionIndex.Value.ToString(CultureInfo.InvariantCulture) : "No connection index");
        }
    }
}
