/*
 * Holds one shared static trace source, created on first use of the class.
 */
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    internal static class WindowTreeSymbolSite
	{
		public static SeverityTraceSource activeSession = new SeverityTraceSource("EnumGenericAssignerFunction");
	}
}
