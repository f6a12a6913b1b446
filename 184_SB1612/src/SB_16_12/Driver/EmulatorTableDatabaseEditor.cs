using System;

using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_16_12.Driver
{
	/// <summary>
	///     Defines the device classification and device type of the SB_16_12 component driver.
	/// </summary>
	internal abstract class EmulatorTableDatabaseEditor<ID> : DeviceDriverFactory
	{
		readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification outputID;


		/// <summary>
		/// The classification is fixed at construction and never changes afterwards; subclasses
		/// choose it.
		/// </summary>
		protected EmulatorTableDatabaseEditor ( PRIRORA.TempestDante.IODevice.DanteDeviceClassification outputID )
		{
			this.outputID = outputID;
		}

		public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification { get { return this.outputID; } }
		/// <summary>
		/// The device type is the generic argument itself, so each closed type reports its own
		/// type.
		/// </summary>
		public override Type DeviceType { get { return typeof( ID ); } }
	}
}
