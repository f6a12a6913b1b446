using PRIRORA.Severity;

namespace GenericFunction
{
	internal static class ActionResolverDirectoryManager
	{
		/// <summary>
		/// A single trace source instance shared by every caller in this module.
		/// </summary>
		public static SeverityTraceSource captionID = new SeverityTraceSource("EnumGenericAssignerFunction");
	}
}
