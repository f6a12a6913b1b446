/*
 * Lists the parameters of a module with a sample-rate converter. Its version tags are on the
 * members rather than on the enum: Fitted dates from 1.0 and SrcEnabled from 3.0.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    public enum DanteModuleWithSrcParameterId
    {
        [InitialVersionFeature]
        [ReadOnly(true)]
        [ParameterId(ParameterId.BrooklynFitted)]
        Fitted,

        [VersionThreePointZeroStageBoxFeature]
        [SubjectToOwnership]
        [ParameterId(ParameterId.DeviceSrc)]
        SrcEnabled
    }
}
