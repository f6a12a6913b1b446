using PRIRORA.UtilsLib;
using System;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Routing
{
    /// <summary>
    /// Singleton object accessor.
    /// </summary>
    public class DeviceFactoryProvider : IProvidesDeviceFactory
    {
        /// <summary>
        /// Singleton object instance.
        /// </summary>
        private static readonly Lazy<DeviceFactoryProvider> Lazy = new Lazy<DeviceFactoryProvider>
            (() => new DeviceFactoryProvider());

        /// <summary>
        /// Availability  of a device factory.
        /// </summary>
        private IProvidesDeviceFactory _providesDeviceFactory;

        /// <summary>
        /// Default constructor.
        /// </summary>
        private DeviceFactoryProvider()
        {
        }

        /// <summary>
        /// Provides access to the singleton.
        /// </summary>
        public static DeviceFactoryProvider Instance
        {
            get
            {
                return Lazy.Value;
            }
        }

        /// <summary>
        /// Registers a device factory provider.
        /// </summary>
        /// <param name="provider">The device factory we're trying to register.</param>
        public void RegisterProvider(IProvidesDeviceFactory provider)
        {
            // Registration is meant to happen once; the assignment below still runs whatever the
            // assert does.
            PriroraAssert.Assert(_providesDeviceFactory == null, "Provider already set.");

            _providesDeviceFactory = provider;
        }

        /// <summary>
        /// Member variable accessor.
        /// </summary>
        public DeviceFactory DeviceFactory
        {
            get
            {
                // Returns null until a provider has been registered.
                return _providesDeviceFactory?.DeviceFactory;
            }
        }
    }
}
