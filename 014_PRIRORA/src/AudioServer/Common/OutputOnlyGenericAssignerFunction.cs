using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
	/// <summary>
	/// WARNING: Will not respond to Inputs or Register to AssignerActions.
	/// Solely working to ensure outputs reflect correct value. 
	/// Use sparingly if you have to use it at all.
	/// </summary>
	class OutputOnlyGenericAssignerFunction : GenericAssignerFunction
	{
		/// <summary>
		/// Registered at Source, with regular 0, index 0, one empty legend and no parent. Input,
		/// actions and display are all no-ops.
		/// </summary>
		public OutputOnlyGenericAssignerFunction(string name)
			: base(name, AssignerRegularity.Source, 0, 0, default(DisplayAs), new[] { string.Empty }, null, DisplayUnits.None)
		{
		}

		protected override void Input(ValueEventArgs rawVal)
		{
		}

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
			ValueEventArgs currentUngroupedValue,
			ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			// Every action is ignored, so operator input never changes the value.
			ignoreAction = true;
			return null;
		}

		protected override void UpdateDisplay(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
		{
		}
	}
}
