/*
 * Extension methods that route a validity change for a generic function. A function implementing
 * IAppliesValidity receives it through ApplyExternalValidity; any other function has it set
 * directly on its GenericAssignerFunction.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
	public static class GenericFunctionValidityApplier
	{
		public static void SetValidity(this GenericFunction genericFunction, bool functionValid)
		{
			if (genericFunction is IAppliesValidity applyAssignerFunctionValidity)
			{
				applyAssignerFunctionValidity.ApplyExternalValidity(functionValid);
			}
			else
			{
				genericFunction.GenericAssignerFunction.SetValidity(functionValid);
			}
		}

		/// <summary>
		/// Both validities default to null and are passed on as given in either branch.
		/// </summary>
		public static void SetValidity(this GenericFunction genericFunction, InputValidity? inputValidity = null, OutputValidity? outputValidity = null)
		{
			if (genericFunction is IAppliesValidity applyAssignerFunctionValidity)
			{
				applyAssignerFunctionValidity.ApplyExternalValidity(inputValidity, outputValidity);
			}
			else
			{
				genericFunction.GenericAssignerFunction.SetValidity(inputValidity, outputValidity);
			}
		}
	}
}
