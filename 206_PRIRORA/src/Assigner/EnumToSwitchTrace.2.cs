using System.Diagnostics;
using System.Xml.Serialization;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkServiceManager;
using PRIRORA.AssignerLib;
using PRIRORA.Utils;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
  /// <summary>
  /// Trace source for the enum to switch conversion.
  /// </summary>
  static class EnumToSwitchTrace
  {
    /// <summary>
    /// Shared static trace source, so every enum to switch conversion logs under the single name
    /// "EnumToSwitch".
    /// </summary>
    public static SeverityTraceSource m_trace = new SeverityTraceSource("EnumToSwitch", true);
  }
}
