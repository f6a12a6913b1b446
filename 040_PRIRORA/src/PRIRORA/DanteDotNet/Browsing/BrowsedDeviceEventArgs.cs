/*
 * Wraps a browsed Device so it can be passed as event data.
 */
using System;
using SolteRen.Browsing;

namespace PRIRORA.DanteDotNet.Browsing
{
	public class BrowsedDeviceEventArgs : EventArgs
	{
		public BrowsedDeviceEventArgs(Device device)
		{
			Device = device;
		}
		/// <summary>
		/// Read-only and set only by the constructor, which accepts null unchecked.
		/// </summary>
		public Device Device { get; }
	}
}
