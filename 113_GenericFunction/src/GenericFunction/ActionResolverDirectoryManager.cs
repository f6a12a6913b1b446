/*
 * Holds one shared SeverityTraceSource, created once under a fixed name, for static use.
 */
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
	internal static class ActionResolverDirectoryManager
	{
		public static SeverityTraceSource captionID = new SeverityTraceSource("EnumGenericAssignerFunction");
	}
}
