/*
 * Holds one read-only Fitted parameter, mapped to ParameterId.BrooklynFitted and added in version
 * 2.0.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum DanteModuleParameterId {
        [ReadOnly(true)]
        [ParameterId(ParameterId.BrooklynFitted)]
        Fitted,
    }
}
