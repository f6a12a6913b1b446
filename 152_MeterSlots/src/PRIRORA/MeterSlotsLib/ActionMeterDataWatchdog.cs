using System;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Watchdog that invokes a callback when it times out
	/// </summary>
	public class ActionMeterDataWatchdog
		: MeterDataWatchdog
	{
		/// <summary>
		/// Not checked for null; a null callback throws only when the watchdog times out.
		/// </summary>
		readonly Action timeoutCallback;

		/// <param name="timeoutCallback">
		/// Action to register watchdog timeouts
		/// </param>
		public ActionMeterDataWatchdog(double watchdogTimeoutMs, string diagName, Action timeoutCallback)
			: base(watchdogTimeoutMs, diagName)
		{
			this.timeoutCallback = timeoutCallback;
		}

		/// <summary>
		/// The base class calls this on timeout; here it only forwards to the callback, so any
		/// meter clearing is up to the callback.
		/// </summary>
		protected override void ResetMeterValues()
		{
			timeoutCallback();
		}
	}
}
