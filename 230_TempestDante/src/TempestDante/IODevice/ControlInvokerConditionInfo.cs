/*
 * Builds Dante device drivers for a browsed device. CheckStore asks the shared drivers factory for
 * candidate driver types, keeps those the caller's filter accepts, and tries BuildDriver on each.
 * BuildDriver confirms with the factory that the type may be built, obtains a hosting index, gets
 * or builds the device through a DeviceBuilder, copies the browsed properties onto it and hands it
 * to the device integrator. Failures reported by return values become null, which CheckStore
 * drops; exceptions are traced, rethrown and end CheckStore with no partial result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Builds device driver instances (<see cref="DanteDeviceDriver" />) for Dante-capable
    ///     <see cref="BrowsedDeviceProperties" />.
    /// </summary>
    [Export]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class ControlInvokerConditionInfo : ContextTypeConditionInfo
    {
        /// <summary>
        ///     Origin given to the device drivers built by this builder.
        /// </summary>
        private const DeviceOrigin DriverOrigin = DeviceOrigin.JustBuild | DeviceOrigin.Discovered;

        private static readonly SeverityTraceSource Tracing =
            new SeverityTraceSource ("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder",
                                     SourceLevels.Warning);
        /// <summary>
        /// Injected through the importing constructor and used as the last step of BuildDriver.
        /// </summary>
        private readonly MenuItemConverterConditionInfo deviceIntegrator;


        /// <summary>
        /// MEF can call a private constructor marked ImportingConstructor, so only composition
        /// creates this shared instance.
        /// </summary>
        [ImportingConstructor]
        private ControlInvokerConditionInfo (MenuItemConverterConditionInfo deviceIntegrator)
        {
            this.deviceIntegrator = deviceIntegrator;
        }

        #region Implementation

        /// <summary>
        /// Returns a HashSet, so a driver instance produced for more than one type appears once;
        /// the result is empty, never null, when no type passes the filter or every build returned
        /// null.
        /// </summary>
        public HashSet<DanteDeviceDriver> CheckStore (
            BrowsedDeviceProperties browsedDeviceProperties,
            Func<Type, Boolean> typeFilter)
        {
            Tracing.TraceEvent (TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
                                    browsedDeviceProperties);

            // get all types that could drive device; peel out nulls in case there are <null>s in output...
            var drivers = new HashSet<DanteDeviceDriver> (
                this.SelectDomain.GenerateContext (browsedDeviceProperties)
                            .Where (typeFilter)
                            .Select (i => this.BuildDriver (browsedDeviceProperties, i))
                            .WhereNotNull());
            // An empty set is only traced; the caller still receives the empty set.
            if (drivers.Count == 0)
                Tracing.TraceEvent (TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
                                        browsedDeviceProperties);
            return drivers;
        }

        private DanteDeviceDriver BuildDriver (
            BrowsedDeviceProperties browsedDeviceProperties,
            Type deviceType)
        {
            // The factory check comes first, so a hosting index is requested only for types the
            // factory accepts.
            if (!this.SelectDomain.CloseAspect (browsedDeviceProperties, deviceType))
            {
                Tracing.TraceEvent (TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.",
                                        browsedDeviceProperties, deviceType);
                return null;
            }

            ushort hostingIndex;
            // A false result ends the attempt with null and no trace, so this failure is silent.
            if (!this.DeployDrive.GenerateHostingIndex (out hostingIndex))
                return null;

            DanteDeviceDriver device;
            try
            {
                using (var deviceBuilder = new DeviceBuilder (this.DeployDrive))
                {
                    // DriverOrigin here is JustBuild combined with Discovered, which separates
                    // these drivers from the settings-built ones that carry JustBuild alone. The
                    // as cast turns a non-Dante result into null, handled like a failed build.
                    device = deviceBuilder.GetOrBuildDevice (hostingIndex, this.SelectDomain, deviceType,
                                                                DriverOrigin) as DanteDeviceDriver;
                }
                if (device == null)
                {
                    Tracing.TraceEvent (TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.",
                                            browsedDeviceProperties, deviceType);
                    return null;
                }
            }
            catch (Exception exc)
            {
                Tracing.TraceEvent (TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                                        browsedDeviceProperties, deviceType, exc.Message);
                // A bare throw keeps the original stack trace for the caller of CheckStore.
                throw;
            }

            try
            {
                // The browsed properties are applied before integration, so the driver already
                // carries them when the integrator receives it.
                device.CloneStoreAndDisconnectNetwork (browsedDeviceProperties);

                // A false result from the integrator is traced as an error and the driver is not
                // returned.
                if (!this.deviceIntegrator.ReplaceControl (device, DriverOrigin))
                {
                    Tracing.TraceEvent (TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                                            browsedDeviceProperties, deviceType, device);
                    return null;
                }
            }
            catch (Exception exc)
            {
                Tracing.TraceEvent (TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                                        browsedDeviceProperties, deviceType, exc.Message);
                throw;
            }
            return device;
        }

        #endregion
    }
}
