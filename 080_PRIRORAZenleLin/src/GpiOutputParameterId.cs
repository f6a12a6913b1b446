/*
 * Lists per-output GPO parameters: a state that is subject to ownership, plus an owner name and
 * local ownership, both added in version 2.0.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.ZenleLin
{
    [OriginalZenleLinFeature]
    public enum GpiOutputParameterId
    {
        [SubjectToOwnership, Snapshotted, ParameterId(ParameterId.GpoState)]
        State,

        [VersionTwoPointZeroZenleLinFeature, ParameterId(ParameterId.Owner)]
        OwnerName,
        
        /// <summary>
        /// Shares the Owner id with OwnerName, but only this member is marked as providing local
        /// ownership state.
        /// </summary>
        [VersionTwoPointZeroZenleLinFeature, ParameterId(ParameterId.Owner), ProvidesLocalOwnershipState]
        [Snapshotted]
        LocalOwnership,
    }
}
