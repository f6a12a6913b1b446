/*
 * Exposes a single read-only diagnostic parameter, an event count mapped to
 * ParameterId.EventCount.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;

namespace PRIRORA.DanteStageBox
{
    [VersionTwoPointZeroStageBoxFeature]
    public enum DiagnosticEventParameterId
    {
        [ReadOnly(true)]
        [ParameterId(ParameterId.EventCount)]
        Count
    }
}
