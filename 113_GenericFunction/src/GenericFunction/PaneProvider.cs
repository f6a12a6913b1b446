/*
 * Exposes one shared, non-readonly static trace source for this library's diagnostics.
 */
namespace PRIRORA.GenericFunctionLib
{
	using PRIRORA.Severity;

	internal static class PaneProvider
	{
		public static SeverityTraceSource parentName = new SeverityTraceSource("EnumGenericAssignerFunction", true);
	}
}
