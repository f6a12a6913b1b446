/*
 * Exposes a text function that hands its value to the shared system time manager as the new system
 * date. It keeps no stored or grouped state.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.SystemTime;

namespace AudioServer
{
	// Sets the system date.
	internal class AddinDesigner : TextGenericFunction
	{
		private static readonly TextValueEventArgs defaultValue = new TextValueEventArgs("todo");
		private static readonly string[] legends = { "Date", "Set system date" };

		public AddinDesigner(FunctionId functionId) : base(defaultValue, false)
		{
			SetFunctions(new TextGenericAssignerFunction(functionId, legends, this),
				new NoGenericStorage(this),
				new NoGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			// The text goes to the manager as typed, since this class does no parsing of its own.
			SystemTimeManager.TheInstance.SetSystemDate(CurrentTextValue.TxtValue);
		}
	}
}
