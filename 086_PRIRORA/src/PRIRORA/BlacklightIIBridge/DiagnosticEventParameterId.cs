using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;
using PRIRORA.BlacklightIIBridge.Annotations;

namespace PRIRORA.BlacklightIIBridge
{
    /// <summary>Diagnostic event parameter identifiers.</summary>
    [InitialVersionFeature]
    public enum DiagnosticEventParameterId
    {
        /// <summary>The count parameter of a diagnostic event.</summary>
        [ReadOnly(true)]
        [ParameterId(ParameterId.EventCount)]
        Count = 0
    }
}
