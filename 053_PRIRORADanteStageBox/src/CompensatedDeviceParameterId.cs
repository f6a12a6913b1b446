/*
 * Lists device-wide parameters for the compensated variant as a subset of DeviceParameterId with
 * no macros or reset, and every member carries ReadOnlyAttribute. Values diverge after
 * AnySignalClipped: AnyAttentionEngaged is 3 here and 4 there.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.DanteStageBox
{
    [VersionOneStageBoxFeature]
    public enum CompensatedDeviceParameterId
    {
        [ReadOnly(true)]
        [ParameterId(ParameterId.OperatingLevel)]
        [OperatingLevels]
        OperatingLevel,

        [ParameterId(ParameterId.AutoPadEnable)]
        [ReadOnly(true)]
        AutoPadEnable,

        [ReadOnly(true)]
        AnySignalClipped,

        [ReadOnly(true)]
        AnyAttentionEngaged,

        [ReadOnly(true)]
        [ParameterId(ParameterId.Owner)]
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
