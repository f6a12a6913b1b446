/*
 * Lists the device-level parameters and tags them with version, snapshot and ownership attributes.
 * OwnerName and LocalOwnership map to the same Owner parameter id, while the three GPO macros
 * carry no id attribute.
 */
using ParameterId = PRIRORA.WelveZo.ParameterIdAttribute;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.MadiBridge {
    [OriginalMadiBridgeFeature]
    public enum DeviceParameterId {
        [VersionOnePointZeroMadiBridgeFeature]
        [ParameterId(WelveZo.ParameterId.Owner)]
        OwnerName,

        [Snapshotted]
        [ProvidesLocalOwnershipState]
        [VersionOnePointZeroMadiBridgeFeature]
        [ParameterId(WelveZo.ParameterId.Owner)]
        LocalOwnership,

        [GpoOwnershipMacro]
        [VersionOnePointZeroMadiBridgeFeature]
        OwnAllUnownedGpos,

        [VersionOnePointZeroMadiBridgeFeature]
        [GpoOwnershipMacro]
        OwnOrTakeAllGpos,

        [GpoOwnershipMacro]
        [VersionOnePointZeroMadiBridgeFeature]
        ReleaseAllOwnedGpos,

        /// <summary>
        /// DeviceReset is the only member without a 1.0 feature tag, and it is subject to
        /// ownership.
        /// </summary>
        [SubjectToOwnership]
        DeviceReset,
    }
}
