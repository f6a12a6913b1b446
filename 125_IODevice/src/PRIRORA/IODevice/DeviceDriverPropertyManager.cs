/*
 * Exposes a device driver's network address and signal-flow direction, falling back to a fully
 * masked address and no flows when the driver or its host is absent. Disposal drops the driver
 * reference, so every property then returns those fallbacks.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice
{
	public abstract class DeviceDriverPropertyManager : IDisposable
	{
		DeviceDriverBase m_deviceDriver;
		
		protected DeviceDriverPropertyManager(DeviceDriverBase deviceDriver)
		{
			DeviceDriver = deviceDriver;
		}

		public DeviceDriverBase DeviceDriver
		{
			get => m_deviceDriver;
			private set => m_deviceDriver = value;
		}

		public Address DeviceAddress => DeviceDriver?.NetHost?.Address ?? Address.FullyMasked;

		public SignalFlows DeviceSignalFlows => DeviceDriver?.SignalFlows ?? SignalFlows.None;

		public bool HostCanTransmitToDevice => DeviceSignalFlows.HasFlag(SignalFlows.Destination);

		public bool HostCanReceiveFromDevice => DeviceSignalFlows.HasFlag(SignalFlows.Source);

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Only managed disposal clears the driver; a false argument leaves it set.
		/// </summary>
		protected virtual void Dispose(bool canDisposedManagedResources)
		{
			if (canDisposedManagedResources)
			{
				DeviceDriver = null;
			}
		}
	}
}
