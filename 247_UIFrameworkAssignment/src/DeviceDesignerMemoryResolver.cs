/*
 * Leaf resolver holding one control id and an optional network function id, both read-only; it
 * keeps the base's empty child list, so tree walks treat it as one entry.
 */
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
	internal class DeviceDesignerMemoryResolver : GroupScopeMemoryResolver
	{
		private readonly ControlId controlId;
		private readonly NetworkFunctionId functionId;

		public DeviceDesignerMemoryResolver(ControlId controlId, NetworkFunctionId functionId = null)
		{
			this.controlId = controlId;
			// Null when omitted; DeviceTokenMemoryResolver substitutes GroupBuilder.NoFunctionId.
			this.functionId = functionId;
		}

		public ControlId ConnectFormAndJoinDirectory
		{
			get { return controlId; }
		}

		public NetworkFunctionId GenerateTeltanexAndJoinDirectory
		{
			get { return functionId; }
		}

	}
}
