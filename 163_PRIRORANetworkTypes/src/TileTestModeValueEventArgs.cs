/*
 * Data-contract ValueEventArgs subtype that adds no members and uses the parameterless base
 * constructor.
 */
using System.ServiceModel;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace PRIRORA.NetworkTypes
{
    [DataContract]
    public class TileTestModeValueEventArgs : ValueEventArgs
    {
        public TileTestModeValueEventArgs() : base() { }
    }
}
