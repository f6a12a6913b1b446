/*
 * Lists the single read-only parameter of a module, which reports whether it is fitted.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    [InitialVersionFeature]
    public enum DanteModuleParameterId
    {
        [ReadOnly(true)]
        [ParameterId(ParameterId.BrooklynFitted)]
        Fitted
    }
}
