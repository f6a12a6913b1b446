/*
 * Holds one read-only Count parameter, mapped to ParameterId.EventCount and added in version 2.0.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum DiagnosticEventParameterId {
        [ReadOnly(true)]
        [ParameterId(ParameterId.EventCount)]
        Count,
    }
}
