/*
 * Event arguments carrying the device driver an event concerns, fixed at construction and possibly
 * null.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.IODevice
{
	[DataContract]
	public class DeviceEventArgs : EventArgs
	{
		readonly DeviceDriverBase m_deviceDriver;

		public DeviceEventArgs(DeviceDriverBase driverBase)
		{
			m_deviceDriver = driverBase;
		}

		public DeviceDriverBase DeviceDriver => m_deviceDriver;
	}
}
