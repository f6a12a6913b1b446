/*
 * Lists a GPO's parameters: a snapshotted, ownership-bound state plus owner name and local
 * ownership. As in the channel enums, both ownership members map to ParameterId.Owner.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.DanteStageBox
{
    [OriginalStageBoxFeature]
    public enum GpiOutputParameterId
    {
        [ParameterId(ParameterId.GpoState)]
        [Snapshotted]
        [SubjectToOwnership]
        State,

        [ReadOnly(true)]
        [ParameterId(ParameterId.Owner)]
        [VersionOneStageBoxFeature]
        OwnerName,

        [Snapshotted]
        [ParameterId(ParameterId.Owner)]
        [ProvidesLocalOwnershipState]
        [VersionOneStageBoxFeature]
        LocalOwnership
    }
}
