/*
 * Diagnostic event parameters, added in contract 1.0; the single Count member is read-only and
 * maps to EventCount.
 */
using ParameterId = PRIRORA.WelveZo.ParameterIdAttribute;
using PRIRORA.MadiBridge.Annotations;
using System.ComponentModel;

namespace PRIRORA.MadiBridge {
    [VersionOnePointZeroMadiBridgeFeature]
    public enum DiagnosticEventParameterId {
        [ReadOnly(true)]
        [ParameterId(WelveZo.ParameterId.EventCount)]
        Count,
    }
}
