/*
 * Versions each member on its own rather than the whole enum. Fitted is read-only and added in
 * 2.0, while SrcEnabled is added in 3.0 and is subject to ownership.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.SB_16_12 {
    public enum DanteModuleWithSrcParameterId {
        [InitialVersionFeature]
        [ReadOnly(true)]
        [ParameterId(ParameterId.BrooklynFitted)]
        Fitted,

        [VersionThreePointZeroStageBoxFeature]
        [ParameterId(ParameterId.DeviceSrc)]
        [SubjectToOwnership]
        SrcEnabled,
    }
}
