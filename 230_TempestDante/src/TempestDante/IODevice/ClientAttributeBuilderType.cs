/*
 * Builds a Dante device driver from saved device settings rather than from a browse result.
 * BuildDeviceDriverFromSettings looks up a driver type by classification name.
 * BuildAndIntegrateDeviceDriver then creates the device through a DeviceBuilder on the inherited
 * ViewConnection, applies the pre-integration settings, hands the driver to the shared
 * ToolbarTypeBuilderType for integration, and finally applies the full settings. Each checked
 * failure along the way returns null.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IBuildsDeviceDriversFromSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ClientAttributeBuilderType : WindowSiteBuilderType, IBuildsDeviceDriversFromSettings
    {
        /// <summary>
        /// This origin is passed to the device builder and also to integration, where
        /// ToolbarTypeBuilderType uses it to choose the domain grouping id for the new device.
        /// </summary>
        private const DeviceOrigin offlineOrigin = DeviceOrigin.OfflineBuild;
        private readonly ToolbarTypeBuilderType integrator;

        [ImportingConstructor]
        private ClientAttributeBuilderType(ToolbarTypeBuilderType deviceIntegrator)
        {
            integrator = deviceIntegrator;
        }

        private static readonly TraceSource tracer = new SeverityTraceSource(
            "TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder",
            warnOnTracingSwitchNotBeingFound: true
            );

        /// <summary>
        /// Build an <see cref="DanteDeviceDriver"/> subclass object from the provided settings.
        /// </summary>
        /// <param name="deviceSettings">The settings to build and configure the device driver with.</param>
        /// <returns>Returns an appropriate <see cref="DanteDeviceDriver"/> subclass that is able to drive the given settings or null if no suitable subclass could be found.</returns>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            var type = FindDeviceDriverType(deviceSettings);
            // A null type means no supported classification has a key whose name equals the
            // settings' classification name, so nothing is built.
            if (type == null)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.", deviceSettings);
                return null;
            }
            return BuildAndIntegrateDeviceDriver(deviceSettings, type);
        }

#pragma warning disable IDE0009
        private DanteDeviceDriver BuildAndIntegrateDeviceDriver(DeviceSettings settings, Type driverType)
        {
            // GetOrBuildDevice needs the hosting index; if the index can't be generated, the build
            // stops with null.
            if (ViewConnection.GenerateHostingIndex(out var hostingIndex) == false)
                return null;

            DanteDeviceDriver newDevice;
            using (var deviceBuilder = new DeviceBuilder(ViewConnection))
            {
                // The builder is disposed as soon as the device exists. The "as" cast gives null
                // if the built device is not a DanteDeviceDriver.
                newDevice = deviceBuilder.GetOrBuildDevice(hostingIndex, ListBookmark, driverType, offlineOrigin) as DanteDeviceDriver;
            }

            if (newDevice == null)
            {
                return null;
            }

            // Pre-integration settings go onto the driver before integration runs. The remaining
            // settings are applied only after integration succeeds, so a driver that fails
            // integration never receives them.
            newDevice.ApplyPreIntegrationSettings(settings);
            if (integrator.SearchDevice(newDevice, offlineOrigin) == false)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", newDevice);
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to integrate Dante device \"{0}\" into the Tempest environment.", newDevice.Name);
                return null;
            }

            newDevice.ApplySettings(0, settings);

            return newDevice;
        }

        private Type FindDeviceDriverType(DeviceSettings settings)
        {
            return ListBookmark.SupportedClassifications.FirstOrDefault(classification => classification.Key.Name == settings.Classification.Name).Value;
        }
#pragma warning restore IDE0009
    }
}
