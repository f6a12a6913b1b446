/*
 * Builds a Dante device driver from stored device settings. The settings' classification name is
 * matched against the factory's supported classifications to choose a driver type; then a hosting
 * index is obtained and the driver is obtained through a DeviceBuilder. Settings are applied in
 * two phases around integration: pre-integration settings before the device integrator sees the
 * driver, full settings only after integration succeeds. Every failure returns null, and with no
 * try/catch here, exceptions from building or integration reach the caller without being traced.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Offers methods that build <see cref="DanteDeviceDriver">IO device drivers</see> programmatically from device
    ///     settings.
    /// </summary>
    /// <seealso cref="DeviceBuilder" />
    /// <seealso cref="DanteDeviceDriver" />
    [Export (typeof (IBuildsDeviceDriversFromSettings))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class PartitionTableConditionInfo : ContextTypeConditionInfo,
                                                         IBuildsDeviceDriversFromSettings
    {
        /// <summary>
        ///     Origin given to the device drivers built by this builder.
        /// </summary>
        private const DeviceOrigin DriverOrigin = DeviceOrigin.JustBuild;

        private static readonly TraceSource Tracing = new SeverityTraceSource ("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder");
        private readonly MenuItemConverterConditionInfo deviceIntegrator;


        [ImportingConstructor]
        private PartitionTableConditionInfo (MenuItemConverterConditionInfo deviceIntegrator)
        {
            this.deviceIntegrator = deviceIntegrator;
        }

        #region IBuildsDeviceDrivers implementation

        /// <summary>
        /// Returns null when no type matches, no hosting index is available, the built object is
        /// not a DanteDeviceDriver, or integration fails; of these, only the first and last are
        /// traced.
        /// </summary>
        public DanteDeviceDriver BuildDeviceDriverFromSettings (DeviceSettings deviceSettings)
        {
            Type driverType = this.FindDriverType (deviceSettings);
            if (driverType == null)
            {
                Tracing.TraceEvent (TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.",
                                        deviceSettings);
                return null;
            }

            return this.BuildDriver (deviceSettings, driverType);
        }

        #endregion

        #region Implementation

        private DanteDeviceDriver BuildDriver (DeviceSettings deviceSettings, Type driverType)
        {
            ushort hostingIndex;
            // A false result returns null without a trace.
            if (!this.DeployDrive.GenerateHostingIndex (out hostingIndex))
                return null;

            DanteDeviceDriver driver;
            using (var builder = new DeviceBuilder (this.DeployDrive))
            {
                driver =
                    builder.GetOrBuildDevice (hostingIndex, this.SelectDomain, driverType, DriverOrigin) as
                    DanteDeviceDriver;
            }
            // The as cast yields null for a non-Dante result, returned silently.
            if (driver == null)
                return null;

            // Pre-integration settings go on first, so the integrator works with a driver that
            // already holds them.
            driver.ApplyPreIntegrationSettings (deviceSettings);

            if (!this.deviceIntegrator.ReplaceControl (driver, DriverOrigin))
            {
                Tracing.TraceEvent (TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", driver);
                return null;
            }

            // Full settings are applied only once integration has succeeded, so a driver rejected
            // by the integrator never receives them.
            driver.ApplySettings (0, deviceSettings);

            return driver;
        }

        private Type FindDriverType (DeviceSettings deviceSettings)
        {
            // Compares classifications by Name, not by instance, so an equal name from a different
            // Classification object still matches. If several share the name, the first in
            // enumeration order wins. No match yields null, and a null Classification on the
            // settings throws NullReferenceException.
            return (from kvp in this.SelectDomain.SupportedClassifications
                    where kvp.Key.Name == deviceSettings.Classification.Name
                    select kvp.Value).FirstOrDefault();
        }

        #endregion
    }
}
