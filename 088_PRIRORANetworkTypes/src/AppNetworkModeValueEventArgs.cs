using System;
using System.Globalization;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The arguments to pass when passing an app's network mode through the app's event mechanism.
    /// 
    /// Note that ConnectionIndex is required when NetworkMode is not Single or Disabled.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class AppNetworkModeValueEventArgs: ValueEventArgs
    {
        /// <summary>
        /// The network mode. This determines how the app uses redundant connections to other apps.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public AppNetworkMode Mode { get; private set; }
        
        /// <summary>
        /// The connection index, indicating which connection of the app the mode applies to.
        /// This is required when NetworkMode is not Single or Disabled.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public int? ConnectionIndex { get; private set; }

        // Default ctor
        public AppNetworkModeValueEventArgs() { }

        /// <summary>
        /// ConnectionIndex defaults to null, which fits Single or Disabled modes only. This
        /// constructor does not check the rule.
        /// </summary>
        public AppNetworkModeValueEventArgs(AppNetworkMode mode, int? connectionIndex = null) : base() 
        {
            Mode = mode;
            ConnectionIndex = connectionIndex;
        }

        /// <summary>
        /// The index is formatted with InvariantCulture so the text is the same on every locale.
        /// Example: mode M with index 2 gives "M 2".
        /// </summary>
        public override string ToString() => $"{Mode} {(ConnectionIndex.HasValue ? ConnectionIndex.Value.ToString(CultureInfo.InvariantCulture) : "No connection index")}";
    }
}
