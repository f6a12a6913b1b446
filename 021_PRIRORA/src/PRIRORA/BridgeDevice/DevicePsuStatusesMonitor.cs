/*
 * Links one PSU-status assigner function per regular to the Dante device whose configuration names
 * that regular as its TDM port number. The constructor records the function name, subscribes to
 * the detector's detection, configuration-change and pre-removal events, and builds the
 * dictionary. Detection and change both relink the device through NavigateTextFile. Pre-removal
 * clears the function that holds it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace PRIRORA.BridgeDevice
{
    public abstract class DevicePsuStatusesMonitor<TDeviceConfiguration>
        where TDeviceConfiguration : ISpecifiesDualDomainDevice
    {
        private string generatorList;

        private const AssignerRegularity managerList = AssignerRegularity.PerBlacklightCard;

        private readonly Dictionary<int, DevicePsuStatusesAssignerFunction> windowCollection;

        protected DevicePsuStatusesMonitor(ConfiguredDeviceDetector configuredDeviceDetector, string functionName)
        {
            // This must come before TestRegistry, because ListXmlFile reads FunctionName for every
            // FunctionId it builds.
            FunctionName = functionName;
            configuredDeviceDetector.DetectedConfiguredDevice += DisableIcon;
            configuredDeviceDetector.DeviceConfigurationChanged += LoadTextFile;
            configuredDeviceDetector.PreConfiguredDeviceRemoved += AllocateMemory;
            windowCollection = TestRegistry();
        }

        protected string FunctionName
        {
            get => generatorList;
            set => generatorList = value;
        }

        private Dictionary<int, DevicePsuStatusesAssignerFunction> TestRegistry()
        {
            // Each regular from AllRegulars becomes a FunctionId, then a function, keyed by that
            // function's Regular. ToDictionary throws ArgumentException if two functions report
            // the same Regular.
            return managerList.AllRegulars().Select(ListXmlFile).Select(nameToken => new DevicePsuStatusesAssignerFunction(nameToken)).ToDictionary(nameToken => nameToken.Regular, nameToken => nameToken);
        }

        private FunctionId ListXmlFile(int nameToken)
        {
            // The last argument is always 0, so regulars are the only thing that tells these IDs
            // apart.
            return new FunctionId(FunctionName, managerList, nameToken, 0);
        }

        private void NavigateTextFile(ConfiguredDualDomainDeviceEventArgs nameToken)
        {
            var configuration = (TDeviceConfiguration)nameToken.DeviceConfiguration;

            // A device that moves port is let go by its old port's function; an unknown port
            // links it to none.
            foreach (var function in windowCollection.Where(pair => pair.Key != configuration.TdmPortNumber && pair.Value.DeviceDriver == nameToken.DanteDevice)) function.Value.DeviceDriver = null;
            // Example: a device moving from port 2 to port 5 is cleared from function 2, then set
            // on function 5. A port with no function leaves the device unlinked.
            if (windowCollection.TryGetValue(configuration.TdmPortNumber, out var devicePsuStatusesAssignerFunction))
            {
                devicePsuStatusesAssignerFunction.DeviceDriver = nameToken.DanteDevice;
            }
        }

        private void DisableIcon(object nameToken, ConfiguredDualDomainDeviceEventArgs reasonCount)
        {
            NavigateTextFile(reasonCount);
        }

        private void LoadTextFile(object nameToken, ConfiguredDualDomainDeviceEventArgs reasonCount)
        {
            NavigateTextFile(reasonCount);
        }

        private void AllocateMemory(object nameToken, DanteDeviceEventArgs reasonCount)
        {
            // NavigateTextFile keeps a device on at most one function, so clearing the first match
            // is enough.
            var function = windowCollection.Values.FirstOrDefault(candidate => candidate.DeviceDriver == reasonCount.DanteDevice);

            if (function != null) function.DeviceDriver = null;
        }
    }
}
