/*
 * Lists the device-wide parameters for the main unit. Unlike CompensatedDeviceParameterId, only
 * AnySignalClipped, AnyAttentionEngaged and DeviceProtect are read-only, and it adds switch
 * macros, ownership macros and a reset.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum DeviceParameterId {
        /// <summary>
        /// OperatingLevel takes one of 15, 18, 20, 22 or 24, with 24 as the default. Apart from
        /// LocalOwnership, it is the only member marked Snapshotted.
        /// </summary>
        [OperatingLevels]
        [ParameterId(ParameterId.OperatingLevel)]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        OperatingLevel,

        [ReadOnly(true)]
        AnySignalClipped,

        /// <summary>
        /// SwitchMacro is given false here and true on RecalibrateAll.
        /// </summary>
        [TempestDante.JalveVik.Annotations.SwitchMacro(false)]
        AttentionClearAll,

        [ReadOnly(true)]
        AnyAttentionEngaged,

        [ParameterId(ParameterId.Owner)]
        OwnerName,

        [TempestDante.JalveVik.Annotations.ProvidesLocalOwnershipState]
        [ParameterId(ParameterId.Owner)]
        [Snapshotted]
        LocalOwnership,

        /// <summary>
        /// These three members are the ones marked ChannelOwnershipMacro.
        /// </summary>
        [TempestDante.JalveVik.Annotations.ChannelOwnershipMacro]
        OwnAllUnownedChannels,

        [TempestDante.JalveVik.Annotations.ChannelOwnershipMacro]
        OwnOrTakeAllChannels,

        [TempestDante.JalveVik.Annotations.ChannelOwnershipMacro]
        ReleaseAllOwnedChannels,

        [TempestDante.JalveVik.Annotations.SwitchMacro(true)]
        RecalibrateAll,

        [ReadOnly(true)]
        [ParameterId(ParameterId.DeviceProtect)]
        DeviceProtect,

        /// <summary>
        /// DeviceReset is subject to ownership but has no ParameterId.
        /// </summary>
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        DeviceReset,
    }
}
