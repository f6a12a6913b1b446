using System;


namespace PRIRORA.DanteDotNet.Browsing
{

	/// <summary>
	/// Provides data for an event raised when the network status of a device changes.
	/// </summary>
	public class DeviceNetworkStatusEventArgs : EventArgs
	{
		#region Fields

		/// <summary>
		/// The device is stored as given; a null device is not rejected here and reaches handlers
		/// unchanged.
		/// </summary>
		private readonly SolteRen.Browsing.Device device;

		/// <summary>
		/// Fixed at construction, so every handler of one event sees the same status.
		/// </summary>
		private readonly DeviceNetworkStatus deviceNetworkStatus;

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceNetworkStatusEventArgs"/> class.
		/// </summary>
		/// <param name="device">The dante device.</param>
		/// <param name="deviceNetworkStatus">The device network status.</param>
		public DeviceNetworkStatusEventArgs(SolteRen.Browsing.Device device, DeviceNetworkStatus deviceNetworkStatus)
		{
			this.device = device;
			this.deviceNetworkStatus = deviceNetworkStatus;
		}

		#endregion


		#region Public Properties

		/// <summary>
		/// Gets the Dante device.
		/// </summary>
		/// <value>
		/// The device.
		/// </value>
		public SolteRen.Browsing.Device Device
		{
			get
			{
				return this.device;
			}
		}

		/// <summary>
		/// Gets the <see cref="DeviceNetworkStatus"/>.
		/// </summary>
		/// <value>
		/// The device network status.
		/// </value>
		public DeviceNetworkStatus DeviceNetworkStatus
		{
			get
			{
				return this.deviceNetworkStatus;
			}
		}

		#endregion

	}

}
