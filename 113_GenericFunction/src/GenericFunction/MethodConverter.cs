/*
 * Provides one static trace source, created once, for shared use.
 */
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  internal static class MethodConverter
  {
    public static SeverityTraceSource traceSource = new SeverityTraceSource(@"EnumGenericAssignerFunction", true);
  }
}
