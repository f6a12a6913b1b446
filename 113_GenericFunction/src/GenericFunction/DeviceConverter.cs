/*
 * Gives converters an abstract base that reports no action-linkable functions.
 */
namespace PRIRORA.GenericFunctionLib
{
	using PRIRORA.Assigner;
	using PRIRORA.CmdInterp;
	using PRIRORA.GenericFunctionLib;
	using System.Collections.Generic;
	using System.Linq;

	internal abstract class DeviceConverter : IHasActionLinkableFunctions
	{
		/// <summary>
		/// Not virtual, so subclasses cannot override this empty result.
		/// </summary>
		public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions => Enumerable.Empty<GenericAssignerFunction>();
	}
}
