/*
 * Process-wide registry of the factories that DeviceController uses to build its control
 * components. The single instance is created lazily on first access, and factories are added under
 * a lock, with null rejected by an assertion.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{

    public sealed class DeviceControlComponentFactoryRegistry
    {
        private DeviceControlComponentFactoryRegistry()
        {
        }

        private static readonly Lazy<DeviceControlComponentFactoryRegistry> instance = new Lazy<DeviceControlComponentFactoryRegistry>(() => new DeviceControlComponentFactoryRegistry());
        public static DeviceControlComponentFactoryRegistry Instance => instance.Value;

        public void RegisterFactories(params IBuildsDeviceControlComponent[] functionFactories)
        {
            // Each factory goes through RegisterFactory in turn, so each one is checked for null.
            functionFactories.ForEach(this.RegisterFactory);
        }

        public void RegisterFactory(IBuildsDeviceControlComponent functionFactory)
        {
            PriroraAssert.Assert(functionFactory != null);

            lock (this.syncObject)
            {
                this.factories.Add(functionFactory);
            }
        }


        public IEnumerable<IBuildsDeviceControlComponent> Factories
        {
            get
            {
                lock (this.syncObject)
                {
                    // Returns the live list itself; the lock covers only handing out the
                    // reference, not later enumeration. A controller built after a registration
                    // sees that factory, but one built before does not, because it copies its
                    // components at construction.
                    return this.factories;
                }
            }
        }


        private readonly object syncObject = new object();
        private readonly List<IBuildsDeviceControlComponent> factories = new List<IBuildsDeviceControlComponent>();

    }
}
