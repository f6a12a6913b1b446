/*
 * Holds the current dual-domain configuration for the LDE device, built from the local device
 * name, a fixed MADI port number and a channel count. Device-name changes, VTL-count changes or
 * ApplyChannelCount build a new configuration and pass it to StoreConfiguration.
 * StoreConfiguration ignores an equal value; otherwise it raises ConfigurationChanging, swaps the
 * value, then raises ConfigurationChanged. Around each swap it also calls the single registered
 * handler, after the event subscribers. Port and name lookups return the configuration only when
 * it matches.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides a <see cref="DeviceConfiguration"/> for use with the Live Dante Expansion (LDE) device.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LdeCurrentConfigurationProvider : IProvidesDualDomainDevices
    {
        /// <summary>
        /// Set once in the constructor, then replaced only through StoreConfiguration.
        /// </summary>
        private PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration currentConfiguration;
        /// <summary>
        /// Only the first registered handler is kept, and it is called after the public events.
        /// </summary>
        private IHandlesDualDomainConfiguation configurationHandler;

        [ImportingConstructor]
        private LdeCurrentConfigurationProvider(IProvidesLiveDanteExpansionVirtualTieLineCount vtlCountProvider)
        {
            virtualTieLineCountProvider = vtlCountProvider;
            // Read once, so every configuration this instance builds carries the same port number.
            madiPortNumber = MadiPortNumberSpecifier.MadiPortNumber;

            LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += OnDeviceNameChanged;
            virtualTieLineCountProvider.CountChanged += OnVirtualTieLineCountChanged;

            // Assigned directly rather than through StoreConfiguration, so construction raises no
            // events and starts with zero channels even if the VTL count is already nonzero.
            currentConfiguration = DefaultConfiguration;
        }

        private static readonly SeverityTraceSource ConfigurationTrace = new SeverityTraceSource("LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information);

        /// <summary>
        /// Callers pass at most 64. For 16, remaining is 48 and width is 16. For 0, remaining is 64
        /// and width is 0. For 64, remaining is 0, so width is forced to 0.
        /// </summary>
        private static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort channelCount)
        {
            var remaining = (ushort)(MadiChannelCount - channelCount);
            var width = remaining == NoChannels ? NoChannels : (ushort) (MadiChannelCount - remaining);

            return new DualDomainChannelsConfiguration(remaining, width);
        }

        private string LocalDeviceName
        {
            // Falls back to an empty string, so built configurations never carry a null name.
            get { return LiveDanteExpansionDeviceNameProvider.DeviceName ?? string.Empty; }
        }

        public DeviceConfiguration DefaultConfiguration
        {
            get
            {
                // Built anew on each read and always uses zero channels.
                return new DeviceConfiguration(madiPortNumber, LocalDeviceName, BuildChannelsConfiguration(0));
            }
        }

        public DeviceConfiguration CurrentConfiguration
        {
            get
            {
                PriroraAssert.Assert(currentConfiguration != null);
                return currentConfiguration;
            }
        }

        private DeviceConfiguration BuildVirtualTieLineConfiguration()
        {
            return new DeviceConfiguration(madiPortNumber, LocalDeviceName, BuildVirtualTieLineChannelsConfiguration());
        }

        private DualDomainChannelsConfiguration BuildVirtualTieLineChannelsConfiguration()
        {
            // Clamping to 64 keeps the subtraction in BuildChannelsConfiguration from wrapping; a
            // count of 80 becomes 64, giving remaining 0 and width 0.
            return BuildChannelsConfiguration(Math.Min(virtualTieLineCountProvider.Count, MadiChannelCount));
        }

        internal void ApplyChannelCount(int channelCount)
        {
            // Counts above 64 are cut to 64 before the ushort cast.
            var clampedCount = (ushort)Math.Min(channelCount, MadiChannelCount);
            StoreConfiguration(new DeviceConfiguration(madiPortNumber, LocalDeviceName, BuildChannelsConfiguration(clampedCount)));
        }

        /// <summary>
        /// Rebuilds from the VTL count, so a channel count stored earlier by ApplyChannelCount is
        /// replaced on the next name or VTL change.
        /// </summary>
        private void RefreshConfiguration()
        {
            StoreConfiguration(BuildVirtualTieLineConfiguration());
        }

        private void StoreConfiguration(DeviceConfiguration configuration)
        {
            PriroraAssert.Assert(configuration != null);
            // A value equal to the current one, as judged by DeviceConfiguration.Equals, raises no
            // events and calls no handler.
            if (currentConfiguration != null && currentConfiguration.Equals(configuration))
            {
                // No change.
                return;
            }

            ConfigurationTrace.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", configuration);
            // The changing notifications run while the old value is still current, so listeners
            // and the handler see the configuration being replaced.
            OnConfigurationChanging();
            currentConfiguration = configuration;
            OnConfigurationChanged();
        }

        internal void RegisterConfigurationHandler(IHandlesDualDomainConfiguation handler)
        {
            if (configurationHandler != null)
            {
                ConfigurationTrace.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to attach multiple configuration handlers.");
                return;
            }

            configurationHandler = handler;
        }

        /// <summary>
        /// Occurs about to commit a new configuration.
        /// </summary>
        public event EventHandler ConfigurationChanging;

        private void OnConfigurationChanging()
        {
            ConfigurationChanging?.Invoke(this, EventArgs.Empty);
            // Event subscribers run before the handler, so LdeMadiChannelsConfigurationApplier's
            // event-driven apply precedes LdeConfigurationHandler's steps.
            configurationHandler?.HandleConfigurationChanging(currentConfiguration);
        }

        /// <summary>
        /// Occurs after a new configuration has been committed.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        private void OnConfigurationChanged()
        {
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            // Event subscribers run first, then the handler, both seeing the newly stored
            // configuration.
            configurationHandler?.HandleConfigurationChanged(currentConfiguration);
        }

        private const ushort MadiChannelCount = 64;
        private const ushort NoChannels = 0;

        private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;
        private readonly int madiPortNumber;

        private void OnDeviceNameChanged(object sender, EventArgs e)
        {
            // Local deployment name changed.
            RefreshConfiguration();
        }

        private void OnVirtualTieLineCountChanged(object sender, EventArgs e)
        {
            // VTL count changed.
            RefreshConfiguration();
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
        {
            // A request for any other port yields null.
            if (tdmPortNumber != ((ISpecifiesDualDomainDevice)CurrentConfiguration).TdmPortNumber)
            {
                // Not for this instance.
                return null;
            }

            return CurrentConfiguration;
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
        {
            // An ordinal, case-sensitive comparison against the current name; a mismatch yields
            // null.
            if (!string.Equals(deviceName, CurrentConfiguration.DeviceName))
            {
                // Not for this instance.
                return null;
            }

            return CurrentConfiguration;
        }
    }
}
