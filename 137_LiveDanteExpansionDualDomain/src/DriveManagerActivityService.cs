/*
 * Holds the current dual-domain device configuration for one MADI port: the port number, the
 * device name and a channel layout derived from the virtual tie-line count. The constructor
 * subscribes to name and count changes and seeds the stored configuration with the zero-VTL
 * layout. Each change event rebuilds the configuration; if it differs from the stored one,
 * currentFilter is raised, the new value is stored, and then ConfigurationChanged is raised. The
 * two lookup methods return the stored configuration only when the port or name matches, otherwise
 * null.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using PRIRORA.DualDomainRouting;

    using PRIRORA.Severity;

    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.LiveDanteExpansion.DualDomain.Config;

    using PRIRORA.UtilsLib;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DriveManagerActivityService : IProvidesDualDomainDevices
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly SeverityTraceSource Logger =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider",
                SourceLevels.Information);

        private const ushort MaximumChannelCount = (ushort)64;

        private const ushort NoChannels = (ushort)0;

        /// <summary>
        /// Channels are what is left of 64 after the VTLs, placed right after them: 16 VTLs gives
        /// 48 channels at offset 16, 0 VTLs gives 64 channels at offset 0, and 64 VTLs gives 0
        /// channels with the offset forced to 0. Callers pass at most 64, either by clamping or by
        /// passing 0.
        /// </summary>
        private static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort virtualTieLineCount)
        {
            ushort channelCount = (ushort)(64 - virtualTieLineCount);
            ushort channelOffset = (channelCount == 0) ? (ushort)0 : (ushort)(64 - channelCount);
            return new DualDomainChannelsConfiguration(channelCount, channelOffset);
        }

        private DeviceConfiguration currentConfiguration;

        private readonly IProvidesLiveDanteExpansionDeviceName deviceNameProvider;

        private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;

        private readonly int madiPortNumber;

        /// <summary>
        /// A missing name becomes an empty string, so every configuration built here has a non-null
        /// name.
        /// </summary>
        private string DeviceName => this.deviceNameProvider.DeviceName ?? string.Empty;

        /// <summary>
        /// A new object is built on each read, always with zero VTLs, so all 64 channels start at
        /// offset 0.
        /// </summary>
        public DeviceConfiguration NavigatePane => new DeviceConfiguration(this.madiPortNumber, this.DeviceName, BuildChannelsConfiguration(0));

        /// <summary>
        /// The constructor stores a value before any event can fire, so the stored configuration is
        /// expected to be set whenever this is read.
        /// </summary>
        public DeviceConfiguration SelectAspect
        {
            get
            {
                PriroraAssert.Assert(this.currentConfiguration != null);
                return this.currentConfiguration;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveManagerActivityService"/> class. 
        /// </summary>
        [ImportingConstructor]
        private DriveManagerActivityService(
            MadiPortNumberSpecifier madiPortNumberSpecifier,
            IProvidesLiveDanteExpansionDeviceName deviceNameProvider,
            IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider)
        {
            this.deviceNameProvider = deviceNameProvider;
            this.virtualTieLineCountProvider = virtualTieLineCountProvider;
            this.madiPortNumber = madiPortNumberSpecifier.MadiPortNumber;

            this.deviceNameProvider.DeviceNameChanged += this.OnDeviceNameChanged;
            this.virtualTieLineCountProvider.CountChanged += this.OnVirtualTieLineCountChanged;

            // The seed uses the zero-VTL layout rather than the provider's current count; the real
            // count is first applied on the next name or count change.
            this.currentConfiguration = this.NavigatePane;
        }

        private DeviceConfiguration BuildCurrentConfiguration()
        {
            return new DeviceConfiguration(this.madiPortNumber, this.DeviceName, this.BuildCurrentChannelsConfiguration());
        }

        private DualDomainChannelsConfiguration BuildCurrentChannelsConfiguration()
        {
            // Clamping keeps the subtraction in BuildChannelsConfiguration from going below zero.
            ushort virtualTieLineCount = Math.Min(this.virtualTieLineCountProvider.Count, (ushort)64);
            return BuildChannelsConfiguration(virtualTieLineCount);
        }

        private void UpdateConfiguration()
        {
            this.StoreConfiguration(this.BuildCurrentConfiguration());
        }

        private void StoreConfiguration(DeviceConfiguration configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // An equal configuration ends here, so repeated or no-op change notifications raise
            // neither event.
            if (this.currentConfiguration != null && this.currentConfiguration.Equals(configuration))
            {
                return;
            }

            Logger.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", new object[] { configuration });

            // currentFilter fires while the old configuration is still stored, so its handlers see
            // the state before the change; ConfigurationChanged fires only after the new value is
            // stored.
            this.RaiseConfigurationChanging();
            this.currentConfiguration = configuration;
            this.RaiseConfigurationChanged();
        }

        /// <summary>
        /// Occurs when the LDE configuration is about to change.
        /// </summary>
        public event EventHandler currentFilter;

        private void RaiseConfigurationChanging()
        {
            this.currentFilter?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the dual domain state changes.
        /// </summary>
        public event EventHandler<DualDomainRoutingConfigurationEventArgs> ConfigurationChanged;

        private void RaiseConfigurationChanged()
        {
            // The event carries a one-element array holding the newly stored configuration.
            this.ConfigurationChanged?.Invoke(this, new DualDomainRoutingConfigurationEventArgs(new ISpecifiesDualDomainDevice[] { this.currentConfiguration }));
        }

        private void OnDeviceNameChanged(object sender, EventArgs e)
        {
            this.UpdateConfiguration();
        }

        private void OnVirtualTieLineCountChanged(object sender, EventArgs e)
        {
            this.UpdateConfiguration();
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
        {
            // The port is read through the ISpecifiesDualDomainDevice view of the stored
            // configuration; any other port gets null.
            if (tdmPortNumber != ((ISpecifiesDualDomainDevice)this.SelectAspect).TdmPortNumber)
            {
                return null;
            }

            return this.SelectAspect;
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
        {
            // Names are compared with string.Equals, which is ordinal and case-sensitive; a
            // different name gets null.
            if (!string.Equals(deviceName, this.SelectAspect.DeviceName))
            {
                return null;
            }

            return this.SelectAspect;
        }
    }
}
