/*
 * A boolean enable switch in console storage that gates another boolean function: each
 * UpdateHardware call marks that function's assigner input valid when this value is true and
 * invalid when false, and a false value also sets that function to false. Switching this back on
 * restores validity but does not turn the dependent function on again.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ AssistantSite
	/// <summary>
	/// Enable control for a dependent function.
	/// </summary>
	internal class AssistantSite : BoolGenericFunction
	{ // {{{ ...

		private readonly BoolGenericFunction rootReasonAndreasonCount;
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
		private static readonly string[] nextUri = new string[2] { "Ena", "Enable" };

		/// <summary>
		/// Create an instance.
		/// </summary>
		public AssistantSite(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BoolGenericFunction activeNames) : base(windowCount, false)
		{
			rootReasonAndreasonCount = activeNames;
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
				new ConsoleStorageGenericStorage(this),
				new NoGenericGrouping(this));
		}

		/// <summary>
		/// Update the Gui.
		/// </summary>
		protected override void UpdateHardware()
		{
			// This local shadows the static default of the same name and holds the current value,
			// not the starting false.
			bool windowCount = CurrentBoolValue.BoolValue;
			rootReasonAndreasonCount.GenericAssignerFunction.SetInputValidity(windowCount ? InputValidity.InputValid : InputValidity.InputInvalid, true);
			if (!windowCount)
			{
				rootReasonAndreasonCount.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
			}
		}
	} // }}}
} // }}}
