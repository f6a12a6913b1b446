using PRIRORA.GenericFunctionLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	/// <summary>
	/// Builds the grouping used by functions that follow the format lock.
	/// </summary>
	public static class FormatLockableGroupingBuilder
	{
		/// <summary>
		/// Format-locked functions follow their master with a plain master/slave link.
		/// </summary>
		public static GenericGrouping BuildFormatLockedGrouping(GenericFunction genericFunction)
		{
			return new LinkToMasterSlaveGenericGrouping(genericFunction);
		}
	}
}
