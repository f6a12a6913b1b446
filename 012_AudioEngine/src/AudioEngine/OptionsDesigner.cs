/*
 * Keeps the last known device type, sample rate and MAC address for one device; InsertXmlFile
 * applies a new set and reports whether any of the three changed.
 */
using System.Net.NetworkInformation;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal class OptionsDesigner
	{
		private HcDeviceType hcDeviceType;

		private readonly PackageScope sampleRateStatus;

		private PhysicalAddress macAddress;

		public HcDeviceType HcDeviceType
		{
			get
			{
				return hcDeviceType;
			}
			private set
			{
				hcDeviceType = value;
			}
		}

		public PackageScope SampleRateStatus => sampleRateStatus;

		public PhysicalAddress MacAddress
		{
			get
			{
				return macAddress;
			}
			private set
			{
				macAddress = value;
			}
		}

		public OptionsDesigner(HcDeviceType deviceType, PackageScope sampleRateStatus)
		{
			HcDeviceType = deviceType;
			this.sampleRateStatus = sampleRateStatus;
		}

		public bool InsertXmlFile(HcDeviceType deviceType, SampleRate sampleRate, PhysicalAddress address)
		{
			bool result = false;
			if (HcDeviceType != deviceType)
			{
				HcDeviceType = deviceType;
				result = true;
			}
			if (SampleRateStatus.SampleRate != sampleRate)
			{
				// Updates the shared status object in place, so holders of SampleRateStatus see
				// the new rate.
				SampleRateStatus.TestEmulator(sampleRate);
				result = true;
			}
			// MacAddress starts null, so the first call with an address counts as a change.
			if (!address.Equals(MacAddress))
			{
				MacAddress = address;
				result = true;
			}
			return result;
		}
	}
}
