/*
 * Keeps the latest Lisa device: when a non-null Lisa device is reported, it stores it, wires
 * keepalive and master-tracker handling to it, then raises LisaDeviceAdded; other device types are
 * ignored.
 */
using System;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner.LISA;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
	public class DeviceChangedHandler : Singleton<DeviceChangedHandler>
	{
		public event EventHandler LisaDeviceAdded;

		public TranslatedOscDevice LisaDevice { get; private set; }

		private readonly LisaKeepalive m_lisaKeepalive;
		private readonly LisaMasterTrackerFunction m_lisaMasterTrackerFunction;

		public DeviceChangedHandler()
		{
			m_lisaKeepalive = new LisaKeepalive();
			m_lisaMasterTrackerFunction = new LisaMasterTrackerFunction("LisaMasterTracker");
		}

		public void HandleDeviceChanged(TranslatedOscDevice device, OscDeviceType deviceType, int deviceIndex)
		{
			// A null device is ignored, so LisaDevice keeps its previous value.
			if (device == null)
			{
				return;
			}

			if (deviceType == OscDeviceType.Lisa)
			{
				LisaDevice = device;
				m_lisaKeepalive.RegisterHandlingWithDevice(LisaDevice);
				m_lisaMasterTrackerFunction.RegisterHandlingWithDevice(LisaDevice);
				// Raised only after both registrations, so subscribers get a device already wired
				// for keepalive and master tracking.
				LisaDeviceAdded?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
