/*
 * Publishes a Blacklight port driver's configured and detected device types as unsigned-integer
 * function outputs. Each function subscribes to its driver's change event in the constructor and
 * also pushes the current value at once, so displays get a value before any change occurs. A
 * missing configured type is reported as a device failure instead of a value.
 */
namespace Blacklight.GenericControl
{
	using System;
	using SolraLor.GenericControl;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Blacklight;

	/// <summary>Controls a function that outputs the configured device type of a Blacklight port.</summary>
	class ConfiguredDeviceTypeFunction : PackageEventArgsServerLayout
	{
		readonly BlacklightPortDriver portDriver;

		public ConfiguredDeviceTypeFunction(FunctionId functionId, BlacklightPortDriver ioManager)
			: base(functionId, DisplayAs.UnsignedInteger, null)
		{
			this.portDriver = ioManager;
			this.portDriver.ConfiguredDeviceTypeChanged += this.OnConfiguredDeviceTypeChanged;
			this.UpdateOutput();
		}

		private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
		{
			this.UpdateOutput();
		}

		void UpdateOutput()
		{
			var t = this.portDriver.ConfiguredDeviceType;
			// Only the configured type is nullable: with no value, nothing is sent and only the
			// validity changes.
			if (t.HasValue)
			{
				this.SetOutputValidity(OutputValidity.Valid, true);
				this.SendToDisplays(new IntValueEventArgs((int)t.Value));
			}
			else
			{
				this.SetOutputValidity(OutputValidity.DeviceFailure, true);
			}
		}
	}

	/// <summary>Controls a function that outputs the detected device type of a Blacklight port.</summary>
	class DetectedDeviceTypeFunction : PackageEventArgsServerLayout
	{
		readonly BlacklightPortDriver portDriver;

		public DetectedDeviceTypeFunction(FunctionId functionId, BlacklightPortDriver ioManager)
			: base(functionId, DisplayAs.UnsignedInteger, null)
		{
			this.portDriver = ioManager;
			this.portDriver.DetectedDeviceTypeChanged += this.OnDetectedDeviceTypeChanged;
			this.UpdateOutput();
		}

		private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
		{
			this.UpdateOutput();
		}

		void UpdateOutput()
		{
			// The detected type always has a value, so it is sent as is and the validity is left
			// unchanged.
			this.SendToDisplays(new IntValueEventArgs((int)this.portDriver.DetectedDeviceType));
		}
	}
}
