/*
 * Lists the device-level parameters of the A variant: operating level, clip and attention
 * summaries, ownership, channel ownership macros, recalibration, protection and reset.
 */
using System.ComponentModel;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    [InitialVersionFeature]
    public enum DeviceParameterId
    {
        [SubjectToOwnership]
        [ParameterId(ParameterId.OperatingLevel)]
        [OperatingLevels]
        [Snapshotted]
        OperatingLevel,

        [ReadOnly(true)]
        AnySignalClipped,

        /// <summary>
        /// AttentionClearAll and RecalibrateAll both use SwitchMacro but pass opposite flags, false
        /// here and true there.
        /// </summary>
        [SwitchMacro(false)]
        AttentionClearAll,

        [ReadOnly(true)]
        AnyAttentionEngaged,

        /// <summary>
        /// OwnerName and LocalOwnership both map to ParameterId.Owner.
        /// </summary>
        [ParameterId(ParameterId.Owner)]
        OwnerName,

        [Snapshotted]
        [ParameterId(ParameterId.Owner)]
        [ProvidesLocalOwnershipState]
        LocalOwnership,

        [ChannelOwnershipMacro]
        OwnAllUnownedChannels,

        [ChannelOwnershipMacro]
        OwnOrTakeAllChannels,

        [ChannelOwnershipMacro]
        ReleaseAllOwnedChannels,

        [ReadOnly(true)]
        ChannelSwitchesEnabled,

        [SwitchMacro(true)]
        RecalibrateAll,

        [ParameterId(ParameterId.DeviceProtect)]
        [ReadOnly(true)]
        DeviceProtect,

        /// <summary>
        /// DeviceReset maps to no network parameter and carries only the ownership tag.
        /// </summary>
        [SubjectToOwnership]
        DeviceReset
    }
}
