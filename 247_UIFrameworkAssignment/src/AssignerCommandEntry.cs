/*
 * Leaf entry of the assigner tree, pairing one control id with an optional network function id,
 * both fixed at construction.
 */
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
	internal class AssignerCommandEntry : AssignerEntry
	{
		/// <summary>
		/// A null function is allowed; populating a group then substitutes
		/// GroupBuilder.NoFunctionId.
		/// </summary>
		public AssignerCommandEntry(ControlId control, NetworkFunctionId function = null)
		{
	        controlId = control;
	        functionId = function;
		}

		public ControlId ControlId
		{
			get { return controlId; }
		}

		public NetworkFunctionId FunctionId
		{
			get { return functionId; }
		}

        private readonly ControlId controlId;
        private readonly NetworkFunctionId functionId;
	}
}
