using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Handles a browse event by refreshing existing drivers for the device and building any
    /// drivers for classifications not yet covered.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    internal sealed class AssistantServiceBuilderType
    {
        #region MEMBER VARIABLES
        [Import]
        private DeviceDriverLookup deviceDriverLookup;

        [Import]
        private ConditionScopeBuilderType driversBuilder;

        [Import]
        private ToolbarTypeBuilderType integrator;
        #endregion MEMBER VARIABLES

        #region TRACING
        private static readonly TraceSource tracer = new SeverityTraceSource(
            "TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler",
            warnOnTracingSwitchNotBeingFound: true
            );
        #endregion TRACING

        #region IMPLEMENTATION
        /// <summary>
        /// Returns null both when the properties cannot be extracted and when no drivers exist or
        /// could be built. Otherwise returns the existing drivers followed by the new ones.
        /// </summary>
        public DanteDeviceDriver[] DetachMethod(Device browsedDevice)
        {
            tracer.TraceEvent(TraceEventType.Information, 0, "UpdateOrBuildDeviceDrivers({0})", browsedDevice);

            // If the correct properties can't be extracted from the browsed device, then we're
            // not returning at least two of the network, vendor or model names and therefore can't
            // do any further work with the device.
            var browsedDeviceProperties = BrowsedDeviceProperties.CheckAction(browsedDevice);
            if (browsedDeviceProperties == null)
            {
                tracer.TraceEvent(TraceEventType.Warning, 0, "UpdateOrBuildDeviceDrivers({0}): Unable to extract all required properties from browsed device.", browsedDevice);
                return null;
            }

            // Get the existing device drivers from the identifier for the browsed device
            var foundDevicesForIdentifier = deviceDriverLookup.GetDeviceDrivers(browsedDeviceProperties);

            // Update device drivers with browsed information as well as completing first-browse actions if necessary
            UpdateDeviceDrivers(foundDevicesForIdentifier, browsedDeviceProperties);

            // Create device drivers according to classification information gathered and existing device drivers
            var newDevicesFromBrowsedProperties = BuildMissingDeviceDrivers(browsedDeviceProperties, foundDevicesForIdentifier);

            // Null rather than an empty array means "nothing for this device".
            if (foundDevicesForIdentifier.Count == 0 && newDevicesFromBrowsedProperties.Count == 0)
            {
                return null;
            }

            return PRIRORA.UtilsLib.Enumerables.Flatten(foundDevicesForIdentifier, newDevicesFromBrowsedProperties).ToArray();
        }

        private void UpdateDeviceDrivers(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties browsedProperties)
        {
            foreach (var dev in deviceDrivers)
            {
                // Drivers already browsed only get their properties refreshed. A driver restored
                // from settings is browsed for the first time here, and that also sets up its
                // metering.
                if (dev.HasBeenBrowsed)
                {
                    dev.EditTreeNodeAndClearCommand(browsedProperties);
                }
                else
                {
                    HandleFirstBrowseOfDevice(dev, browsedProperties);
                }
            }
        }

        private void HandleFirstBrowseOfDevice(DanteDeviceDriver deviceDriver, BrowsedDeviceProperties browsedProperties)
        {
            // The metering result is not checked. The trace line reports the properties as applied
            // in either case.
            integrator.AllocateTemplate(deviceDriver, browsedProperties);
            tracer.TraceEvent(TraceEventType.Information, 0, "HandleFirstBrowseOfDevice({0}, {1}): Applied browsed properties.", deviceDriver, browsedProperties);
        }

        private HashSet<DanteDeviceDriver> BuildMissingDeviceDrivers(BrowsedDeviceProperties browsedProperties, HashSet<DanteDeviceDriver> existingDrivers)
        {
            // Build list of classifications that already have device drivers associated with them
            var filter = new ExistingTypesFilter();
            // Filtering is by exact runtime type, so at most one driver of each subclass exists
            // per browsed identifier.
            filter.existingTypes = new HashSet<Type>(existingDrivers.Select(_ => _.GetType()));
            Func<Type, bool> predicate = filter.IsNotExisting;
            return driversBuilder.EnableAspect(browsedProperties, predicate);
        }

        private sealed class ExistingTypesFilter
        {
#pragma warning disable IDE0044
            /// <summary>
            /// Contains a list of the types (subclasses of <see cref="DanteDeviceDriver"/>) of
            /// existing device drivers associated with the device described by the
            /// browsed device's identifier.
            /// </summary>
            public HashSet<Type> existingTypes = null;

            public bool IsNotExisting(Type type) => !this.existingTypes.Contains(type);
        }
        #endregion IMPLEMENTATION
    }
}
