/*
 * A device-control component that shows the classification of the attached driver as a read-only
 * value. Setting DeviceDriver sends a list with one classification to displays, or an empty list
 * when the driver is cleared. Input is ignored. The nested factory builds one component for each
 * regularity and index, and TeltanexLayoutGroupAttribute assigns its driver.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl {
	internal class ControlOptionsGroupAttribute
		: AssignerFunction
		, IDeviceControlComponent {
		private DeviceDriverBase deviceDriver;

		public ControlOptionsGroupAttribute(AssignerRegularity regularity, int index)
			: base(new FunctionId("DeviceClassification", regularity, index, 0)
					, DisplayAs.DeviceClassification, new ClassificationsValueEventArgs(), InputValidity.ReadOnly, OutputValidity.ReadOnly, DisplayUnits.Hz, LedColourType.Undefined, true) { }

		public DeviceDriverBase DeviceDriver {
			get { return deviceDriver; }
			set {
				// Assigning the same driver again returns early, so displays are updated only when
				// the driver really changes.
				if (ReferenceEquals(deviceDriver, value)) { return; }
				deviceDriver = value;
				SendToDisplays(deviceDriver == null
					? new ClassificationsValueEventArgs()
					: new ClassificationsValueEventArgs(new[] { deviceDriver.Classification }));
			}
		}

		protected override void Input(ValueEventArgs e) {}

		public class ReferenceHelperGroupAttribute : IBuildsDeviceControlComponent {
			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) {
				return new ControlOptionsGroupAttribute(regularity, index);
			}
		}
	}
}
