/*
 * Lists the device-level parameters of the B variant, all read-only. It has no macros,
 * recalibration or reset members and nothing snapshotted or subject to ownership, unlike
 * DeviceParameterId.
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
    public enum CompensatedDeviceParameterId
    {
        /// <summary>
        /// The level choices are 15, 18, 20, 22 and 24, with 24 as the default.
        /// </summary>
        [ParameterId(ParameterId.OperatingLevel)]
        [OperatingLevels]
        [ReadOnly(true)]
        OperatingLevel,

        [ReadOnly(true)]
        AnySignalClipped,

        [ReadOnly(true)]
        AnyAttentionEngaged,

        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        OwnerName,

        [ParameterId(ParameterId.Owner)]
        [ProvidesLocalOwnershipState]
        [ReadOnly(true)]
        LocalOwnership,

        [ParameterId(ParameterId.DeviceProtect)]
        [ReadOnly(true)]
        DeviceProtect
    }
}
