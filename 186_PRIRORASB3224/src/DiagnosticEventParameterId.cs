/*
 * Lists the parameters of a diagnostic event, added at contract 2.0: one read-only count mapped to
 * ParameterId.EventCount.
 */
using PRIRORA.WelveZo;
using PRIRORA.SB_32_24.Annotations;
using System.ComponentModel;

namespace PRIRORA.SB_32_24
{
    [VersionTwoPointZeroFeature]
    public enum DiagnosticEventParameterId
    {
        [ReadOnly(true)]
        [ParameterId(ParameterId.EventCount)]
        Count
    }
}
