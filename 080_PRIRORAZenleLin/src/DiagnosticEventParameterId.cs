/*
 * Lists diagnostic event parameters, which were introduced with contract version 2.0.
 */
using System.ComponentModel;
using PRIRORA.ZenleLin.Annotations;
using PRIRORA.WelveZo;

namespace PRIRORA.ZenleLin
{
    [VersionTwoPointZeroZenleLinFeature]
    public enum DiagnosticEventParameterId
    {
        /// <summary>
        /// Read-only, and exposed under the shared EventCount id.
        /// </summary>
        [ParameterId(ParameterId.EventCount), ReadOnly(true)]
        Count,
    }
}
