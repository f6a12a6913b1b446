/*
 * Per-output GPO parameters. The state is snapshotted and subject to ownership, and two 1.0
 * additions expose the owner, both mapped to the same Owner parameter id.
 */
using ParameterId = PRIRORA.WelveZo.ParameterIdAttribute;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.MadiBridge {
    [OriginalMadiBridgeFeature]
    public enum GpiOutputParameterId {
        [Snapshotted]
        [SubjectToOwnership]
        [ParameterId(WelveZo.ParameterId.GpoState)]
        State,

        [ParameterId(WelveZo.ParameterId.Owner)]
        [VersionOnePointZeroMadiBridgeFeature]
        OwnerName,

        /// <summary>
        /// Supplies the local ownership state and is snapshotted along with State.
        /// </summary>
        [Snapshotted]
        [ProvidesLocalOwnershipState]
        [VersionOnePointZeroMadiBridgeFeature]
        [ParameterId(WelveZo.ParameterId.Owner)]
        LocalOwnership,
    }
}
