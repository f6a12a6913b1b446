using PRIRORA.DanteDotNet.Routing;
using System;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// This class provides the <see cref="DeviceFactory"/> of the routing processor as a singleton.
	/// </summary>
	internal sealed class DeviceFactoryProvider : IProvidesDeviceFactory
	{
		private static readonly Lazy<DeviceFactoryProvider> instance = new Lazy<DeviceFactoryProvider>(() => new DeviceFactoryProvider());

		private readonly DeviceFactory deviceFactory;
/// <summary>
/// The factory is read once, when Instance is first used, and that same reference is returned from
/// then on.
/// </summary>
private DeviceFactoryProvider() { this.deviceFactory = ProcessorProvider.Instance.Processor.DeviceFactory; }
	public static DeviceFactoryProvider Instance { get { return instance.Value; }	}

		/// <summary>
		/// This property contains the <see cref="DeviceFactory"/> that can be used to construct devices.
		/// </summary>
		public DeviceFactory DeviceFactory
		{ get { return this.deviceFactory; } }
	}
}
