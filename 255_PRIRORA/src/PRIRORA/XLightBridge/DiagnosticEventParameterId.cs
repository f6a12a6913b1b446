/*
 * Diagnostic event parameter identifiers, added in contract version 2.0.
 */
namespace PRIRORA.XLightBridge
{
  using System.ComponentModel;
  using PRIRORA.WelveZo;
  using PRIRORA.XLightBridge.Annotations;

  [InitialVersionFeature]
  public enum DiagnosticEventParameterId
  {
    /// <summary>
    /// Count maps onto the shared ParameterId.EventCount and is read-only.
    /// </summary>
    [ParameterId(ParameterId.EventCount)]
    [ReadOnly(true)] Count
  }
}
