/*
 * Lists the device-level parameters, with attributes marking which are read-only, which contract
 * version added them, which are GPO ownership macros and which shared parameter id each maps to.
 */
using System.ComponentModel;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.ZenleLin
{
    [OriginalZenleLinFeature]
    public enum DeviceParameterId
    {
        [ReadOnly(true)]
        Name,

        /// <summary>
        /// Tagged as added in version 2.0, which is narrower than the original-feature tag on the
        /// enum itself.
        /// </summary>
        [BoolValue(true), VersionTwoPointZeroZenleLinFeature, ParameterId(ParameterId.GpioFitted)]
        [ReadOnly(true)]
        GpioFitted,

        /// <summary>
        /// All three GPO ownership macros are version 2.0 additions.
        /// </summary>
        [VersionTwoPointZeroZenleLinFeature]
        [GpoOwnershipMacro]
        OwnAllUnownedGpos,

        [VersionTwoPointZeroZenleLinFeature]
        [GpoOwnershipMacro]
        OwnOrTakeAllGpos,

        [VersionTwoPointZeroZenleLinFeature]
        [GpoOwnershipMacro]
        ReleaseAllOwnedGpos,
        
        /// <summary>
        /// DeviceReset is the only member here that is marked as subject to ownership.
        /// </summary>
        [SubjectToOwnership]
        DeviceReset,
    }
}
