/*
 * Mirrors the time manager's last NTP connection result as a switch value. The constructor
 * subscribes to the manager's change event, and each notification copies the result into the
 * value.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.SystemTime;

namespace AudioServer
{
	// Shows whether the last NTP request succeeded.
	internal class DeviceToken : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs defaultValue = new BoolValueEventArgs(false);
		private static readonly string[] legends = { "CnSt", "Connection status" };

		public DeviceToken(FunctionId functionId) : base(defaultValue, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(functionId, legends, this),
				new NoGenericStorage(this),
				new NoGenericGrouping(this));

			SystemTimeManager.TheInstance.LastNtpRequestSuccessfulChanged += OnLastNtpRequestSuccessfulChanged;
		}

		private void OnLastNtpRequestSuccessfulChanged(object sender, EventArgs e)
		{
			// A sender that is not a SystemTimeManager is ignored.
			SystemTimeManager manager = sender as SystemTimeManager;
			if (null != manager)
			{
				SetValue(new BoolValueEventArgs(manager.LastNtpConnectionSucceeded), false, 0);
			}
		}

		/// <summary>
		/// Left empty because the value flows from the manager into this function, not outward.
		/// </summary>
		protected override void UpdateHardware()
		{
		}
	}
}
