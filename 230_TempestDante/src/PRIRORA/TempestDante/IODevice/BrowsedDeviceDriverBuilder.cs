/*
 * Builds Dante device drivers for a browsed device. BuildDriversForBrowsedDevice takes the
 * candidate driver types that DriversFactory.ViewPartition returns for the device properties and
 * keeps those that pass the caller's typeFilter. It runs BuildDriver on each and collects the
 * non-null results into a set. BuildDriver passes a type through DisableRegistry and then gets a
 * hosting index from DevicesHost. It gets or builds the device with a DeviceBuilder, then calls
 * AllocateToolboxAndJoinDirectory and integrator.LoadEditor, both with the Browsed origin. A false
 * result at any step gives null, while exceptions are traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Builds Dante device drivers for browsed devices from the device driver types known to the local system.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BrowsedDeviceDriverBuilder : DeviceDriversBuilderBase
    {
        /// <summary>
        /// This source is created at the Warning level, so the Information traces in this class
        /// fall below its configured level.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", System.Diagnostics.SourceLevels.Warning);
        /// <summary>
        /// The same origin is passed to both GetOrBuildDevice and LoadEditor, so construction and
        /// integration see the same origin.
        /// </summary>
        private const DeviceOrigin Origin = DeviceOrigin.Browsed;
        private readonly CommandServiceMemoryResolver integrator;

        [ImportingConstructor]
        private BrowsedDeviceDriverBuilder(CommandServiceMemoryResolver integrator)
        {
            this.integrator = integrator;
        }

        public HashSet<DanteDeviceDriver> BuildDriversForBrowsedDevice(BrowsedDeviceProperties deviceProperties, Func<Type, bool> typeFilter)
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.", deviceProperties);
            // The LINQ chain is lazy and runs only when the HashSet constructor enumerates it. If
            // two driver types yield equal driver objects, the set holds that driver once. An
            // exception from BuildDriver stops the enumeration, so later types are not tried.
            var drivers = new HashSet<DanteDeviceDriver>(DriversFactory.ViewPartition(deviceProperties).Where(typeFilter).Select(driverType => BuildDriver(deviceProperties, driverType)).WhereNotNull());
            if (drivers.Count == 0)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.", deviceProperties);
            }
            return drivers;
        }

        /// <summary>
        /// Try to build a device driver instance based on the provided device driver type and dante device info.
        /// </summary>
        /// <param name="deviceProperties">Device info.</param>
        /// <param name="driverType">IODeviceDriver type.</param>
        /// <returns>A device driver instance, or null.</returns>
        private DanteDeviceDriver BuildDriver(BrowsedDeviceProperties deviceProperties, Type driverType)
        {
            // A false result skips this driver type with null, and no hosting index is taken.
            if (!DriversFactory.DisableRegistry(deviceProperties, driverType))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.", deviceProperties, driverType);
                return null;
            }
            ushort hostingIndex;
            // Without a hosting index, nothing is built and null is returned without a trace.
            if (!DevicesHost.GenerateHostingIndex(out hostingIndex))
            {
                return null;
            }
            DanteDeviceDriver driver;
            try
            {
                // The using block disposes the builder before the driver is configured further.
                using (var builder = new DeviceBuilder(DevicesHost))
                {
                    // The `as` cast turns a built device that is not a DanteDeviceDriver into
                    // null, which the next check reports.
                    driver = builder.GetOrBuildDevice(hostingIndex, DriversFactory, driverType, Origin) as DanteDeviceDriver;
                }
                if (driver == null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.", deviceProperties, driverType);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.", deviceProperties, driverType, ex.Message);
                // A bare throw keeps the original stack trace and ends the whole
                // BuildDriversForBrowsedDevice call.
                throw;
            }
            try
            {
                // AllocateToolboxAndJoinDirectory runs before integration, so LoadEditor receives
                // a driver already set up with the device properties.
                driver.AllocateToolboxAndJoinDirectory(deviceProperties);
                // If LoadEditor returns false, the driver is not returned to the caller.
                if (!integrator.LoadEditor(driver, Origin))
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).", deviceProperties, driverType, driver);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.", deviceProperties, driverType, ex.Message);
                throw;
            }
            return driver;
        }
    }
}
