/*
 * Holds the single current dual-domain device configuration of the LDE and rebuilds it whenever
 * the device name or the virtual tie line count reported by its providers changes. Each rebuild
 * combines the MADI port number fixed at construction, the current name and a channel range
 * derived from the clamped VTL count. StoreConfiguration ignores a result equal to the stored one;
 * otherwise it raises ConfigurationChanging while the old value is still stored, swaps in the new
 * value, then raises ConfigurationChanged carrying it. The IProvidesDualDomainDevices lookups
 * answer only for this one device and return null for any other port or name.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.LiveDanteExpansion.DualDomain.Config;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Encapsulates the latest LDE configuration. Raises events on config change.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeCurrentConfigurationProvider : IProvidesDualDomainDevices
    {
        #region Static Fields

        /// <summary>
        /// Logs at Information level and above, which covers the message written each time a
        /// configuration is stored.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information);

        #endregion

        #region Fields

        /// <summary>
        /// Upper bound of the VTL channel range. The count from the provider is clamped to this
        /// before any range is built.
        /// </summary>
        private const ushort MaximumVtls = 64;

        private const ushort MinimumVtls = 0;

        private readonly IProvidesLiveDanteExpansionDeviceName deviceNameProvider;

        private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;

        /// <summary>
        /// Read once from the MADI port specifier. A later change there never reaches this
        /// provider.
        /// </summary>
        private readonly int tdmPortNumber;

        /// <summary>
        /// Always non-null after construction. Only StoreConfiguration replaces it, and only with a
        /// value that differs from the stored one.
        /// </summary>
        private DeviceConfiguration deviceConfiguration;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Subscribes to both providers, then sets the initial value directly. No events are raised
        /// for that initial value. It uses zero VTLs and the current name, not the count provider's
        /// value, so the count is first used on the next CountChanged or DeviceNameChanged.
        /// </summary>
        [ImportingConstructor]
        private LdeCurrentConfigurationProvider(
            MadiPortNumberSpecifier madiPortNumberProvider, 
            IProvidesLiveDanteExpansionDeviceName deviceNameProvider, 
            IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider)
        {
            this.deviceNameProvider = deviceNameProvider;
            this.virtualTieLineCountProvider = virtualTieLineCountProvider;
            this.tdmPortNumber = madiPortNumberProvider.MadiPortNumber;

            this.deviceNameProvider.DeviceNameChanged += this.HandleDeviceNameChanged;

            this.virtualTieLineCountProvider.CountChanged += this.HandleVirtualTieLineCountChanged;

            this.deviceConfiguration = this.DefaultConfiguration;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Builds a new instance on every read, using the current device name and the range for
        /// zero requested VTLs.
        /// </summary>
        public DeviceConfiguration DefaultConfiguration
        {
            get
            {
                return new DeviceConfiguration(this.tdmPortNumber, this.DeviceName, CreateChannelsConfiguration(0));
            }
        }

        /// <summary>
        /// The snapshot handed to subscribers and to the lookup methods. It is replaced as a whole,
        /// never modified in place.
        /// </summary>
        public DeviceConfiguration CurrentConfiguration
        {
            get
            {
                PriroraAssert.Assert(this.deviceConfiguration != null);
                return this.deviceConfiguration;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A null name from the provider becomes an empty string, so a configuration never carries
        /// a null device name from here.
        /// </summary>
        private string DeviceName
        {
            get
            {
                return this.deviceNameProvider.DeviceName ?? string.Empty;
            }
        }

        #endregion

        #region Methods

        private DeviceConfiguration BuildConfiguration()
        {
            return new DeviceConfiguration(this.tdmPortNumber, this.DeviceName, this.BuildChannelsConfiguration());
        }

        private DualDomainChannelsConfiguration BuildChannelsConfiguration()
        {
            // Math.Min keeps the argument at or below 64, so the ushort subtraction in
            // CreateChannelsConfiguration cannot wrap.
            return CreateChannelsConfiguration(Math.Min(this.virtualTieLineCountProvider.Count, MaximumVtls));
        }

        private void UpdateConfiguration()
        {
            this.StoreConfiguration(this.BuildConfiguration());
        }

        /// <summary>
        /// Single path for changing the stored configuration. The equality check means name or
        /// count events that produce an identical configuration raise no events.
        /// </summary>
        private void StoreConfiguration(DeviceConfiguration deviceConfiguration)
        {
            PriroraAssert.Assert(deviceConfiguration != null);

            if (this.deviceConfiguration != null && this.deviceConfiguration.Equals(deviceConfiguration))
            {
                return;
            }

            Log.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", deviceConfiguration);

            // Changing must be raised before the assignment. LdeRoutesRemaker caches the routes in
            // this handler while the old configuration still applies.
            this.OnConfigurationChanging();
            this.deviceConfiguration = deviceConfiguration;
            this.OnConfigurationChanged();
        }

        #endregion

        #region Public Events

        public event EventHandler ConfigurationChanging;

        #endregion

        #region Methods

        /// <summary>
        /// Turns a requested VTL count into a first/last pair counted down from 64. For example, 16
        /// gives first = 48 and last = 64 - 48 = 16, while 0 gives first = 64 and last = 0. When
        /// first is 0, last is taken from MinimumVtls. Callers pass at most 64: the default passes
        /// 0 and BuildChannelsConfiguration clamps.
        /// </summary>
        private static DualDomainChannelsConfiguration CreateChannelsConfiguration(ushort requestedVirtualTieLines)
        {
            ushort firstVirtualTieLine = (ushort)(MaximumVtls - requestedVirtualTieLines);
            ushort lastVirtualTieLine = firstVirtualTieLine == 0 ? MinimumVtls : (ushort)(MaximumVtls - firstVirtualTieLine);

            return new DualDomainChannelsConfiguration(firstVirtualTieLine, lastVirtualTieLine);
        }

        private void OnConfigurationChanging()
        {
            var handler = this.ConfigurationChanging;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        #region Public Events

        public event EventHandler<DualDomainRoutingConfigurationEventArgs> ConfigurationChanged;

        /// <summary>
        /// The event arguments wrap the new configuration in a one-element array, because this
        /// provider only ever describes one device.
        /// </summary>
        private void OnConfigurationChanged()
        {
            var handler = this.ConfigurationChanged;
            if (handler != null)
                handler(this, new DualDomainRoutingConfigurationEventArgs(new ISpecifiesDualDomainDevice[] { this.deviceConfiguration }));
        }

        #region Implemented Interfaces

        #region IProvidesDualDomainDevices

        /// <summary>
        /// Returns the current configuration only when the port matches the fixed MADI port.
        /// Otherwise it returns null.
        /// </summary>
        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(
            int tdmPortNumber)
        {
            if (tdmPortNumber != ((ISpecifiesDualDomainDevice)this.CurrentConfiguration).TdmPortNumber)
            {
                return null;
            }

            return this.CurrentConfiguration;
        }

        /// <summary>
        /// Uses string.Equals, an ordinal and case-sensitive comparison. Any other name returns
        /// null.
        /// </summary>
        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
        {
            if (!string.Equals(deviceName, this.CurrentConfiguration.DeviceName))
            {
                return null;
            }

            return this.CurrentConfiguration;
        }

        #endregion

        #endregion

        #region Event Handling

        /// <summary>
        /// Both handlers rebuild the whole configuration from the providers' current values rather
        /// than patching the changed field.
        /// </summary>
        private void HandleDeviceNameChanged(object sender, EventArgs e)
        {
            this.UpdateConfiguration();
        }

        private void HandleVirtualTieLineCountChanged(object sender, EventArgs e)
        {
            this.UpdateConfiguration();
        }

        #endregion

        #endregion
    }
}
