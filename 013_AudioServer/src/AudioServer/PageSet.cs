/*
 * Text function that hands its value to the shared time manager as the new system time, with a
 * default of midnight and no stored or grouped state.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.SystemTime;

namespace AudioServer
{
	// Sets the system time.
	internal class PageSet : TextGenericFunction
	{
		private static readonly TextValueEventArgs defaultValue = new TextValueEventArgs("00:00:00");
		private static readonly string[] legends = { "Time", "Set system time" };

		public PageSet(FunctionId functionId) : base(defaultValue, false)
		{
			SetFunctions(new TextGenericAssignerFunction(functionId, legends, this),
				new NoGenericStorage(this),
				new NoGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			// The text reaches the manager as typed, with no parsing here.
			SystemTimeManager.TheInstance.SetSystemTime(CurrentTextValue.TxtValue);
		}
	}
}
