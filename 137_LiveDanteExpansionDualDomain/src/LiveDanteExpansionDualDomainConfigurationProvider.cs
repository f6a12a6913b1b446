/*
 * Holds the one current dual-domain device configuration, built from a MADI port number read once
 * at construction, the device name, and a channel split derived from the virtual tie line count.
 * Name and count change events rebuild it. StoreConfiguration drops a value that Equals the
 * current one; otherwise it raises the changing notifications, swaps the value, then raises the
 * changed notifications. Each notification fires the public event first and then calls the single
 * attached handler. Lookups by TDM port number or device name return the current configuration
 * only on a match, else null.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LiveDanteExpansionDualDomainConfigurationProvider :
        IProvidesDualDomainDevices
    {
        private readonly IProvidesLiveDanteExpansionDeviceName deviceNameProvider;
        private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;
        private readonly int madiPortNumber;

        [ImportingConstructor]
        private LiveDanteExpansionDualDomainConfigurationProvider(MadiPortNumberSpecifier madiPortNumberSpecifier,
            IProvidesLiveDanteExpansionDeviceName deviceNameProvider,
            IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider)
        {
            this.deviceNameProvider = deviceNameProvider;
            this.virtualTieLineCountProvider = virtualTieLineCountProvider;
            madiPortNumber = madiPortNumberSpecifier.MadiPortNumber;
            this.deviceNameProvider.DeviceNameChanged += HandleDeviceNameChanged;
            this.virtualTieLineCountProvider.CountChanged += HandleVirtualTieLineCountChanged;

            // Starts from the zero tie line default rather than the provider's current count, so a
            // nonzero count takes effect only at the next name or count event or
            // SetVirtualTieLineCount call.
            currentConfiguration = DefaultConfiguration;
        }

        private DeviceConfiguration currentConfiguration;
        private IHandlesDualDomainConfiguation configurationHandler;

        private const ushort MaxChannelCount = 64;
        private const ushort NoChannels = 0;

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider",
                SourceLevels.Information);

        /// <summary>
        /// The second value equals the tie line count and the first is the channels left over,
        /// except that a full count gives zero for both: 0 gives (64, 0), 16 gives (48, 16) and 64
        /// gives (0, 0). Callers clamp the count to 64 first.
        /// </summary>
        private static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort virtualTieLineCount)
        {
            ushort first = (ushort)(MaxChannelCount - virtualTieLineCount);
            ushort second = first == NoChannels ? NoChannels : (ushort)(MaxChannelCount - first);
            return new DualDomainChannelsConfiguration(first, second);
        }

        /// <summary>
        /// A null name from the provider becomes an empty string in every configuration built here.
        /// </summary>
        private string DeviceName => deviceNameProvider.DeviceName ?? string.Empty;

        /// <summary>
        /// A new object on each read, holding the (64, 0) split for zero tie lines.
        /// </summary>
        public DeviceConfiguration DefaultConfiguration => new DeviceConfiguration(madiPortNumber,
            DeviceName,
            BuildChannelsConfiguration(NoChannels));

        public DeviceConfiguration CurrentConfiguration
        {
            get
            {
                PriroraAssert.Assert(currentConfiguration != null);
                return currentConfiguration;
            }
        }

        private DeviceConfiguration BuildConfiguration()
        {
            return new DeviceConfiguration(madiPortNumber, DeviceName, BuildChannelsConfigurationFromTieLineCount());
        }

        private DualDomainChannelsConfiguration BuildChannelsConfigurationFromTieLineCount()
        {
            // Clamping to 64 keeps the subtraction in BuildChannelsConfiguration from going below
            // zero.
            return BuildChannelsConfiguration(Math.Min(virtualTieLineCountProvider.Count, MaxChannelCount));
        }

        /// <summary>
        /// Stores a split for the given count without touching the count provider, so the next name
        /// or count event rebuilds from the provider's count and may replace it; a value of 100 is
        /// stored as 64.
        /// </summary>
        internal void SetVirtualTieLineCount(int virtualTieLineCount)
        {
            ushort count = (ushort)Math.Min(virtualTieLineCount, MaxChannelCount);
            StoreConfiguration(new DeviceConfiguration(madiPortNumber, DeviceName, BuildChannelsConfiguration(count)));
        }

        private void UpdateConfiguration()
        {
            StoreConfiguration(BuildConfiguration());
        }

        private void StoreConfiguration(DeviceConfiguration configuration)
        {
            PriroraAssert.Assert(configuration != null);
            if (currentConfiguration != null && currentConfiguration.Equals(configuration))
                return;
            Tracer.TraceEvent(TraceEventType.Information, 0, "Storing {0}.",
                configuration);
            // Changing fires before the swap, so its handler receives the old configuration;
            // changed fires after the swap and receives the new one.
            OnConfigurationChanging();
            currentConfiguration = configuration;
            OnConfigurationChanged();
        }

        internal void AttachConfigurationHandler(IHandlesDualDomainConfiguation handler)
        {
            // Only the first handler is kept; later calls log a warning and are ignored.
            if (configurationHandler != null)
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0,
                    "An attempt was made to attach multiple configuration handlers.");
                return;
            }

            configurationHandler = handler;
        }

        public event EventHandler ConfigurationChanging;

        private void OnConfigurationChanging()
        {
            ConfigurationChanging?.Invoke(this, EventArgs.Empty);
            configurationHandler?.HandleConfigurationChanging(currentConfiguration);
        }

        public event EventHandler ConfigurationChanged;

        private void OnConfigurationChanged()
        {
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            configurationHandler?.HandleConfigurationChanged(currentConfiguration);
        }

        private void HandleDeviceNameChanged(object sender, EventArgs e)
        {
            UpdateConfiguration();
        }

        private void HandleVirtualTieLineCountChanged(object sender, EventArgs e)
        {
            UpdateConfiguration();
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(
            int tdmPortNumber)
        {
            return tdmPortNumber != ((ISpecifiesDualDomainDevice)CurrentConfiguration).TdmPortNumber ? null : CurrentConfiguration;
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(
            string deviceName)
        {
            // string.Equals is ordinal and case-sensitive, and because DeviceName is never null, a
            // null argument never matches.
            return !string.Equals(deviceName, CurrentConfiguration.DeviceName) ? null : CurrentConfiguration;
        }
    }
}
