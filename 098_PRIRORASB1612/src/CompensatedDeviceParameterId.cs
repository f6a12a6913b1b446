/*
 * Device-level parameters for the compensated unit, all of them read-only. OperatingLevel is
 * limited to 15, 18, 20, 22 or 24, and compared with DeviceParameterId there are no macros, no
 * reset, and no snapshot or ownership-subject markers.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum CompensatedDeviceParameterId {
        [ReadOnly(true)]
        [OperatingLevels]
        [ParameterId(ParameterId.OperatingLevel)]
        OperatingLevel,

        [ReadOnly(true)]
        AnySignalClipped,

        [ReadOnly(true)]
        AnyAttentionEngaged,

        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        OwnerName,

        [TempestDante.JalveVik.Annotations.ProvidesLocalOwnershipState]
        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        LocalOwnership,

        [ReadOnly(true)]
        [ParameterId(ParameterId.DeviceProtect)]
        DeviceProtect,
    }
}
