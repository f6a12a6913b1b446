/*
 * Builds and integrates Dante device drivers for a device that was found by browsing. The public
 * method asks the global factory for candidate driver types and keeps the ones the caller's
 * predicate accepts. It then tries each type through the private overload, and attempts that fail
 * yield null and are dropped, so the result holds only drivers that were built and attached. Each
 * attempt checks the factory's ShowActivator gate, reserves a hosting index from DevicesHost,
 * builds the driver through a DeviceBuilder, gives it the browsed properties and hands it to the
 * injected integrator. Exceptions from building or attachment are traced and rethrown to the
 * caller.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Shared, so one instance per composition container serves every caller, with the integrator
    /// injected once through the private importing constructor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BrowsedDeviceDriverBuilder
    {
        #region Static Fields

        /// <summary>
        /// The same origin tags the driver when it is built and when it is passed to the
        /// integrator, so both steps agree on where the device came from.
        /// </summary>
        private const DeviceOrigin BuiltDeviceOrigin = DeviceOrigin.User;

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder",
                SourceLevels.Warning);

        #endregion

        #region Fields

        private readonly DeploymentOptionsGroupAttribute deviceIntegrator;

        #endregion

        [ImportingConstructor]
        private BrowsedDeviceDriverBuilder(DeploymentOptionsGroupAttribute deviceIntegrator)
        {
            this.deviceIntegrator = deviceIntegrator;
        }

        /// <summary>
        /// An empty set means either no candidate type passed the predicate or every attempt
        /// returned null. An exception from any attempt propagates out of this method, and the
        /// remaining types are not tried.
        /// </summary>
        public HashSet<DanteDeviceDriver> BuildDriversForBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties,
            Func<Type, bool> shouldBuildDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");

            Tracer.TraceEvent(TraceEventType.Information, 0,
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
                browsedDeviceProperties);

            // The LINQ chain is lazy, so the drivers are actually built while the HashSet is being
            // filled, one type at a time in the order ResolvePartition yields them. WhereNotNull
            // removes the attempts that returned null.
            var returnValue = new HashSet<DanteDeviceDriver>(
                GlobalDanteDeviceDriversFactory.Instance.ResolvePartition(
                    browsedDeviceProperties)
                    .Where(shouldBuildDriverType)
                    .Select(deviceDriverType => BuildDriverForBrowsedDevice(browsedDeviceProperties, deviceDriverType))
                    .WhereNotNull());
            // This branch is reached both when no type passed the filter and when every attempt
            // returned null.
            if (returnValue.Count == 0)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
                    browsedDeviceProperties);
            }

            return returnValue;
        }

        private DanteDeviceDriver BuildDriverForBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties,
            Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // The factory decides whether this type may be built for this device. A refusal
            // returns null before any hosting index is reserved.
            if (!GlobalDanteDeviceDriversFactory.Instance.ShowActivator(browsedDeviceProperties,
                deviceDriverType))
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.",
                    browsedDeviceProperties,
                    deviceDriverType);
                return null;
            }

            ushort deviceIndex;
            // The index is reserved before building. When none can be generated, the attempt
            // returns null without writing a trace.
            if (!DevicesHost.Instance.GenerateHostingIndex(out deviceIndex))
            {
                return null;
            }

            DanteDeviceDriver danteDeviceDriver;
            try
            {
                // The builder is disposed as soon as GetOrBuildDevice returns, before the driver
                // is configured and integrated below.
                using (
                    var builder =
                        new DeviceBuilder(DevicesHost.Instance))
                {
                    // The as-cast yields null when the built device isn't a DanteDeviceDriver, and
                    // that case is then handled like a failed build.
                    danteDeviceDriver =
                        builder.GetOrBuildDevice(deviceIndex,
                            GlobalDanteDeviceDriversFactory.Instance,
                            deviceDriverType,
                            BuiltDeviceOrigin) as DanteDeviceDriver;
                }
                if (danteDeviceDriver == null)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0,
                        "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.",
                        browsedDeviceProperties,
                        deviceDriverType);
                    return null;
                }
            }
            catch (Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0,
                        "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                        browsedDeviceProperties,
                        deviceDriverType,
                        exception.Message);
                // A bare throw keeps the original stack trace, so the public caller's enumeration
                // stops at this type.
                throw;
            }

            try
            {
                // The driver receives the browsed device's properties first, and only then is it
                // passed to the integrator with the same origin used to build it.
                danteDeviceDriver.NavigateViewAndAttachConnection(browsedDeviceProperties);

                if (!deviceIntegrator.AttachConnection(danteDeviceDriver,
                    BuiltDeviceOrigin))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0,
                        "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                        browsedDeviceProperties,
                        deviceDriverType,
                        danteDeviceDriver);
                    // A false return from the integrator counts as a soft failure: it is traced as
                    // an error and returned as null, whereas exceptions are rethrown.
                    return null;
                }
            }
            catch (Exception exception)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                    browsedDeviceProperties,
                    deviceDriverType,
                    exception.Message);
                throw;
            }

            return danteDeviceDriver;
        }
    }
}
