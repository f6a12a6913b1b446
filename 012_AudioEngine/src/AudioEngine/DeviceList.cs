/*
 * Event arguments carrying one FileConverter value, set in the constructor and read-only afterward
 * because its setter is private.
 */
using System;

namespace AudioEngine
{
	internal class DeviceList : EventArgs
	{
		private FileConverter versionList;

		public DeviceList(FileConverter bla)
		{
			BlacklightDeviceStatus = bla;
		}

		/// <summary>
		/// The Blacklight device status
		/// </summary>
		public FileConverter BlacklightDeviceStatus
		{
			get { return versionList; }
			private set { versionList = value; }
		}
	}
}
