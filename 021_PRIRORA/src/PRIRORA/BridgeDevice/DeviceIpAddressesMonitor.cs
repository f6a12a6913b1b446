/*
 * Links each IP-address assigner function, keyed by the number compared with a configuration's TDM
 * port number, to the Dante device configured on that port. The constructor subscribes to the
 * detector's detection, configuration-change and pre-removal events, then builds the keyed
 * functions. Detection and change events both go through ViewBuilder to relink a device. Removal
 * clears whichever function currently holds the device.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace PRIRORA.BridgeDevice
{
    public abstract class DeviceIpAddressesMonitor<TDeviceConfiguration>
        where TDeviceConfiguration : ISpecifiesDualDomainDevice
    {
        private readonly Dictionary<int, DeviceIpAddressesAssignerFunction> windowCollection;

        protected DeviceIpAddressesMonitor(ConfiguredDeviceDetector configuredDeviceDetector, string name)
        {
            configuredDeviceDetector.DetectedConfiguredDevice += BatchBuildGroup;
            configuredDeviceDetector.PreConfiguredDeviceRemoved += SaveStub;
            configuredDeviceDetector.DeviceConfigurationChanged += FindToolbox;
            // ReduceProcess is the factory the builder calls to create each function from its
            // FunctionId.
            windowCollection = new DeviceFunctionsDictionaryBuilder<DeviceIpAddressesAssignerFunction>(name, AssignerRegularity.PerBlacklightCard).BuildFunctions(ReduceProcess);
        }

        private DeviceIpAddressesAssignerFunction ReduceProcess(FunctionId nameToken)
        {
            return new DeviceIpAddressesAssignerFunction(nameToken);
        }

        private void BatchBuildGroup(object nameToken, ConfiguredDualDomainDeviceEventArgs reasonCount)
        {
            ViewBuilder(reasonCount);
        }

        private void SaveStub(object nameToken, DanteDeviceEventArgs reasonCount)
        {
            // ViewBuilder leaves each device on at most one function, so the first match is the
            // only one.
            var function = windowCollection.Values.FirstOrDefault(candidate => candidate.DeviceDriver == reasonCount.DanteDevice);
            
            // A device held by no function, such as one on an unknown port, changes nothing.
            if (function != null) function.DeviceDriver = null;
        }

        private void FindToolbox(object nameToken, ConfiguredDualDomainDeviceEventArgs reasonCount)
        {
            ViewBuilder(reasonCount);
        }

        private void ViewBuilder(ConfiguredDualDomainDeviceEventArgs nameToken)
        {
            // The cast throws InvalidCastException if the configuration is not a
            // TDeviceConfiguration.
            var configuration = (TDeviceConfiguration)nameToken.DeviceConfiguration;

            // A device that moves port is let go by its old port's function; an unknown port
            // links it to none.
            foreach (var function in windowCollection.Where(pair => pair.Key != configuration.TdmPortNumber && pair.Value.DeviceDriver == nameToken.DanteDevice)) function.Value.DeviceDriver = null;
            // Example: a device moving from port 2 to port 5 is first cleared from function 2,
            // then assigned to function 5, replacing any device function 5 held before.
            if (windowCollection.TryGetValue(configuration.TdmPortNumber, out var deviceIpAddressesAssignerFunction))
            {
                deviceIpAddressesAssignerFunction.DeviceDriver = nameToken.DanteDevice;
            }
        }
    }
}
