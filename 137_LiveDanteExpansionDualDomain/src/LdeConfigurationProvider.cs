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
    /// Provides LDE dual-domain devices.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeConfigurationProvider : IProvidesDualDomainDevices
    {
        /// <summary>
        /// The unit carries 64 channels in all, shared between tie lines and the other domain.
        /// </summary>
        private const ushort maximumChannels = 64;
        /// <summary>
        /// With zero tie lines by default, all 64 channels go to the remaining domain.
        /// </summary>
        private const ushort defaultTieLineCount = 0;
        /// <summary>
        /// The trace name is kept as a fixed string and does not follow this class name.
        /// </summary>
        private static readonly SeverityTraceSource tracer = new("LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information);
        private readonly IProvidesLiveDanteExpansionVirtualTieLineCount tieLineCountProvider;
        private readonly int tdmPortNumber;
        private DeviceConfiguration? configuration;
        private IHandlesDualDomainConfiguation? configurationHandler;

        [ImportingConstructor]
        private LdeConfigurationProvider(IProvidesLiveDanteExpansionVirtualTieLineCount tieLineCountProvider)
        {
            this.tieLineCountProvider = tieLineCountProvider;
            // Port number is read once; later changes to the specifier are not seen.
            this.tdmPortNumber = MadiPortNumberSpecifier.MadiPortNumber;

            // A static event holds this instance for the life of the process.
            LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += this.OnDeviceNameChanged;
            this.tieLineCountProvider.CountChanged += this.OnTieLineCountChanged;

            // Assigned directly, so no change events fire during construction.
            this.configuration = this.DefaultConfiguration;
        }

        /// <summary>
        /// Occurs before configuration of LDE changes.
        /// </summary>
        public event EventHandler? ConfigurationChanging;

        /// <summary>
        /// Occurs when configuration of LDE changes.
        /// </summary>
        public event EventHandler? ConfigurationChanged;

        /// <summary>
        /// A null name becomes empty, so lookups by name match an empty name.
        /// </summary>
        private string DeviceName => LiveDanteExpansionDeviceNameProvider.DeviceName ?? string.Empty;

        /// <summary>
        /// Gets the default <see cref="DeviceConfiguration"/> based on ambient values.
        /// </summary>
        public DeviceConfiguration DefaultConfiguration => new(this.tdmPortNumber, this.DeviceName, BuildChannelsConfiguration(defaultTieLineCount));

        /// <summary>
        /// Gets the applied <see cref="DeviceConfiguration"/>.
        /// </summary>
        public DeviceConfiguration CurrentConfiguration
        {
            get
            {
                PriroraAssert.Assert(this.configuration is not null);
                return this.configuration;
            }
        }

        private DeviceConfiguration BuildConfiguration() => new(this.tdmPortNumber, this.DeviceName, this.BuildTieLinesChannelsConfiguration());

        /// <summary>
        /// Counts above 64 are clamped. A negative count turns into a large value when cast, so the
        /// provider is assumed to return counts of zero or more.
        /// </summary>
        private DualDomainChannelsConfiguration BuildTieLinesChannelsConfiguration() => BuildChannelsConfiguration((ushort)Math.Min(this.tieLineCountProvider.Count, maximumChannels));

        /// <summary>
        /// Reapplies the configuration with <paramref name="tieLineCount"/> specified as the number
        /// of tie-lines.
        /// </summary>
        /// <param name="tieLineCount">The specified maximum tie-lines.</param>
        internal void ApplyTieLineCount(int tieLineCount)
        {
            // Same clamp as the provider count; the result bypasses the provider's own value.
            ushort count = (ushort)Math.Min(tieLineCount, maximumChannels);
            this.StoreConfiguration(new DeviceConfiguration(this.tdmPortNumber, this.DeviceName, BuildChannelsConfiguration(count)));
        }

        /// <summary>
        /// Reapplies the configuration built from the current tie-line count.
        /// </summary>
        private void ReapplyConfiguration() => this.StoreConfiguration(this.BuildConfiguration());

        private void StoreConfiguration(DeviceConfiguration newConfiguration)
        {
            PriroraAssert.Assert(newConfiguration is not null);
            // An equal configuration is dropped, so no events fire for no-op updates. This relies
            // on DeviceConfiguration equality.
            if (this.configuration is not null && this.configuration.Equals(newConfiguration))
            {
                return;
            }

            tracer.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", newConfiguration);
            // The changing handler receives the old configuration and the changed handler the new
            // one, because the field is swapped between the two calls.
            this.OnConfigurationChanging();
            this.configuration = newConfiguration;
            this.OnConfigurationChanged();
        }

        /// <summary>
        /// Gets the <see cref="ISpecifiesDualDomainDevice"/> at <paramref name="tdmPortNumber"/>.
        /// </summary>
        /// <param name="tdmPortNumber">The specified port on LDE device.</param>
        /// <returns>The <see cref="ISpecifiesDualDomainDevice"/> at <paramref name="tdmPortNumber"/>;
        /// otherwise, <c>null</c> if there is no <see cref="ISpecifiesDualDomainDevice"/> at <paramref name="tdmPortNumber"/>.</returns>
        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber) => tdmPortNumber != ((ISpecifiesDualDomainDevice)this.CurrentConfiguration).TdmPortNumber ? null : this.CurrentConfiguration;

        /// <summary>
        /// Gets the <see cref="ISpecifiesDualDomainDevice"/> for <paramref name="deviceName"/>.
        /// </summary>
        /// <param name="deviceName">The name of the device.</param>
        /// <returns>The <see cref="ISpecifiesDualDomainDevice"/> for <paramref name="deviceName"/>; otherwise,
        /// <c>null</c> if there is no <see cref="ISpecifiesDualDomainDevice"/> for <paramref name="deviceName"/>.</returns>
        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName) => !string.Equals(deviceName, this.CurrentConfiguration.DeviceName) ? null : this.CurrentConfiguration;

        /// <summary>
        /// Worked example: 10 tie lines leave remaining 54 and tie-line channels 10. With 64 tie
        /// lines, remaining is 0, so tie-line channels are forced to 0 as well.
        /// </summary>
        private static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort tieLineCount)
        {
            ushort remainingChannels = (ushort)(maximumChannels - tieLineCount);
            ushort tieLineChannels = remainingChannels is 0 ? (ushort)0 : (ushort)(maximumChannels - remainingChannels);
            return new DualDomainChannelsConfiguration(remainingChannels, tieLineChannels);
        }

        internal void SetConfigurationHandler(IHandlesDualDomainConfiguation handler)
        {
            // Only the first handler is kept; later calls are logged and ignored.
            if (this.configurationHandler is not null)
            {
                tracer.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "An attempt was made to attach multiple configuration handlers.");
                return;
            }

            this.configurationHandler = handler;
        }

        private void OnConfigurationChanging()
        {
            this.ConfigurationChanging?.Invoke(this, EventArgs.Empty);
            this.configurationHandler?.HandleConfigurationChanging(this.configuration);
        }

        private void OnConfigurationChanged()
        {
            this.ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            this.configurationHandler?.HandleConfigurationChanged(this.configuration);
        }

        private void OnDeviceNameChanged(object? sender, EventArgs e) => this.ReapplyConfiguration();

        private void OnTieLineCountChanged(object? sender, EventArgs e) => this.ReapplyConfiguration();
    }
}
