using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.JalveVik
{
    /// <summary>
    /// One-time registration of the remote (Dante) devices' assigner messages.
    /// </summary>
    public static class RemoteDevicesUtil
    {
        /// <summary>
        /// Registers the value event args that the Dante devices' assigner functions send (the
        /// local ownership state), in the known-type list and in the protobuf type model, so they
        /// can be serialized typed as ValueEventArgs. Call it before the first such message.
        /// </summary>
        public static void RegisterAssignerEventArgsForDanteTypes()
        {
            ValueEventArgs.AddKnownTypes(typeof(EnumValueEventArgs<OwnershipState>));
            Singleton<ProtoBufTypeModelUtils>.Instance.AddExtraSubType(typeof(ValueEventArgs), typeof(EnumValueEventArgs<OwnershipState>));
        }
    }
}
