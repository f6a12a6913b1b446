/*
 * Leaf of the control tree that pairs a control id with an optional network function id. Both are
 * fixed at construction, and the leaf has no children.
 */
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
	internal class ControlItem : ControlContainer
	{
		private readonly ControlId controlId;
		private readonly NetworkFunctionId functionId;

		public ControlItem(ControlId controlId, NetworkFunctionId functionId = null)
		{
			this.controlId = controlId;
			this.functionId = functionId;
		}

		public ControlId ControlId
		{
			get { return controlId; }
		}

		public NetworkFunctionId FunctionId
		{
			get { return functionId; }
		}
	}
}
