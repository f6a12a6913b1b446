/*
 * Shows the classification of the device driver attached to one assigner slot as a text value on
 * the displays. Setting DeviceDriver is the only thing that sends a value: each real change sends
 * either an empty classification list or a one-item list. Input from the displays is ignored. The
 * nested Factory builds one instance for a given regularity and slot number.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.IODevice.GenericControl
{
	internal class DeviceClassificationAssignerFunction: AssignerFunction, IDeviceControlComponent
	{
		private DeviceDriverBase deviceDriver;

		/// <summary>
		/// The function id is "DeviceClassification" with sub number 0, and the function starts out
		/// showing an empty classification list.
		/// </summary>
		public DeviceClassificationAssignerFunction(AssignerRegularity regularity, int number): base(new FunctionId("DeviceClassification", regularity, number, 0), DisplayAs.TEXT_EDIT, new ClassificationsValueEventArgs(), InputValidity.ANY_INPUT, OutputValidity.CONDITIONAL_OUTPUT, DisplayUnits.UNSPECIFIED, 0, true)
		{
		}

		/// <summary>
		/// Gets/sets the Device object this object is associated with (if any).
		/// </summary>
		public DeviceDriverBase DeviceDriver
		{
			get
			{
				return deviceDriver;
			}
			set
			{
				// Assigning the same driver again returns early, so the displays get no repeated
				// value.
				if (deviceDriver == value)
				{
					return;
				}
				deviceDriver = value;
				// A null driver clears the displays with an empty list; otherwise the list holds
				// just that driver's Classification.
				SendToDisplays(deviceDriver == null ? new ClassificationsValueEventArgs() : new ClassificationsValueEventArgs(new[] {deviceDriver.Classification}));
			}
		}

		/// <summary>
		/// Intentionally empty: the value cannot be set from a display.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}

		/// <summary>
		/// Factory class that implements <see cref="IBuildsDeviceControlComponent"/> to build a
		/// <see cref="DeviceClassificationAssignerFunction"/> object
		/// </summary>
		public class Factory: IBuildsDeviceControlComponent
		{
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int number)
			{
				return new DeviceClassificationAssignerFunction(regularity, number);
			}
		}
	}
}
