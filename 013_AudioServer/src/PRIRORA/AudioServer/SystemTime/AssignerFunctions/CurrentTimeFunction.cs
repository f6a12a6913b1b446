using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.SystemTime.AssignerFunctions
{
	// This function deals with the current time
	public class CurrentTimeFunction : DisableableAssignerFunction
	{
		/// <summary>
		/// Only displays time; input is ignored, and the manager's TimeDateChanged event drives
		/// every update.
		/// </summary>
		public CurrentTimeFunction(FunctionId functionId)
			: base(functionId, DisplayAs.DisplayAsReal,
				null, InputValidity.InputValid, OutputValidity.OutputValid,
				DisplayUnits.DisplayUnitsUnknown, LedColourType.White)
		{
			// legends
			AddLegends(legends);

			// subscriptions - the function subscribes to this because we need to update our legend, not because of the
			//   display.  The system time manager then subscribes to tell us when a new time comes in.
			// First, unsubscribe - in case the hardware came back up and the manager had already started sending current times
			if (null != subscribedInstance)
			{
				SystemTimeManager.TheInstance.TimeDateChanged -= subscribedInstance.OnTimeDateChanged;
			}
			SystemTimeManager.TheInstance.TimeDateChanged += OnTimeDateChanged;
			subscribedInstance = this;
		}

		/// <summary>
		/// Events whose args are not DateTimeEventArgs are dropped, so displays keep their last
		/// time.
		/// </summary>
		private void OnTimeDateChanged(object sender, EventArgs e)
		{
			DateTimeEventArgs newValue = e as DateTimeEventArgs;
			if (null == newValue)
			{
				return;
			}

			SendToDisplays(newValue);
		}

		/// <summary>
		/// Deliberately empty so operator input never changes the shown time.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		private static readonly string[] legends = { "Time", "Master Time" };

		private static CurrentTimeFunction subscribedInstance;
	}
}
