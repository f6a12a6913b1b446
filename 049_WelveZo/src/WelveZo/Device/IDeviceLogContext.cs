/*
 * Supplies the trace source, device name and online flag for device logging.
 */
using System.Diagnostics;

namespace PRIRORA.WelveZo.Device
{
	internal interface IDeviceLogContext
	{
		TraceSource Trace { get; }

		string DeviceName { get; }

		bool
			IsOnline { get; }
	}
}
