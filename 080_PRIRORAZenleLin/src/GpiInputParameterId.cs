/*
 * Lists per-input GPI parameters, where the single read-only State maps to the shared GpiState id.
 */
using System.ComponentModel;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.WelveZo;

namespace PRIRORA.ZenleLin
{
    [OriginalZenleLinFeature]
    public enum GpiInputParameterId
    {
        [ReadOnly(true), ParameterId(ParameterId.GpiState)]
        State,
    }
}
