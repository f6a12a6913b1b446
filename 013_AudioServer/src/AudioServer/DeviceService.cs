/*
 * Drives a single LED switch from a set of boolean output settings. The LED is on only while every
 * setting is false, and it goes off as soon as any one is true. Pressing the switch, or setting it
 * on, sets every setting to false. Each of those changes raises SettingChanged, and that event
 * brings the LED up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class DeviceService : DisableableAssignerFunction
	{
		private readonly BoolSettingFunction[] outputAvailable;

		public DeviceService(string uniqueId, AssignerRegularity regularity, int position,
			int instanceFlags, string[] legends, IEnumerable<BoolSettingFunction> outputAvailable)
			: base(uniqueId, regularity, position, instanceFlags, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid,
				OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 0)
		{
			AddLegends(legends);

			// The sequence is copied once into an array, so later loops and Any calls do not
			// enumerate the caller's collection again.
			this.outputAvailable = outputAvailable.ToArray();
			foreach (BoolSettingFunction function in this.outputAvailable)
			{
				function.SettingChanged += InitialiseCloseButton;
			}

			// Sets the first LED state from the settings' current values, before any change event
			// has fired.
			UpdateState();
		}

		protected override void Input(ValueEventArgs e)
		{
			SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
			if (switchArgs != null)
			{
				if (switchArgs.SwitchValue == SwitchEventType.Press || switchArgs.SwitchValue == SwitchEventType.On)
				{
					//This case is handled in the UpdateState event for each of the consituent
					//boolean functions.
					foreach (BoolSettingFunction function in outputAvailable)
					{
						function.SetValue(BoolValueEventArgs.False);
					}
				}
			}
		}

		private void InitialiseCloseButton(object sender, EventArgs e)
		{
			UpdateState();
		}

		private void UpdateState()
		{
			// For example, with three outputs where one is true, Any returns true and the LED is
			// sent Off. After a press clears all three, each change event sends On.
			SendToDisplays(outputAvailable.Any(ct => ct.CurrentBoolValue.BoolValue)
				? LedValueEventArgs.Off
				: LedValueEventArgs.On);
		}

	}
}
