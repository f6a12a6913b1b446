using System.ServiceModel;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Indicates that the user has requested that all Sofk Key function slots on the current device be set to "empty".
    /// </summary>
    [DataContract]
    public class SoftKeyClearAllFunctionSlotsValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// This carries no payload. The event type alone states the request to clear all slots.
        /// </summary>
        public SoftKeyClearAllFunctionSlotsValueEventArgs() : base() { }
    }
}
