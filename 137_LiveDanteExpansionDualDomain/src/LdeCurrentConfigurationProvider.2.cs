/*
 * Holds the one current Live Dante Expansion device configuration, built from the MADI port
 * number, the device name and channel limits derived from a channel count. Device name changes and
 * virtual tie line count changes rebuild it, and SetEnabledChannelCount stores one for an explicit
 * count. Store replaces the configuration only when it differs, raising ConfigurationChanging
 * while the old value is still current and ConfigurationChanged after the new one is set, each
 * followed by the attached handler. Lookups by TDM port number or device name return the current
 * configuration or null.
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
    /// <summary>
    /// Offers access to the current <see cref="DeviceConfiguration"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeCurrentConfigurationProvider : IProvidesDualDomainDevices
    {
        private static readonly SeverityTraceSource
            trace =
                new SeverityTraceSource("LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider",
                                        SourceLevels.Information);

        /// <summary>
        /// Creates a <see cref="DualDomainChannelsConfiguration"/> for the specified
        /// number of enabled channels.
        /// </summary>
        /// <param name="enabledChannelCount"> </param>
        private static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort enabledChannelCount)
        {
            // Splits the 64 channels: Dante-to-TDM gets what the enabled count leaves and
            // TDM-to-Dante gets the enabled count, except that both are 0 when all 64 are enabled.
            // For example, 0 gives 64 and 0, 16 gives 48 and 16, and 64 gives 0 and 0. Callers cap
            // the count at 64 first, because a larger value would wrap in the ushort subtraction.
            ushort maxDanteToTdmChannels =
                (ushort)(DefaultMaxDanteToTdmChannelCount - enabledChannelCount);
            ushort maxTdmToDanteChannels = maxDanteToTdmChannels ==
                                           0
                                               ? (ushort)0
                                               : (ushort)(DefaultMaxDanteToTdmChannelCount -
                                                             maxDanteToTdmChannels);

            return new DualDomainChannelsConfiguration(maxDanteToTdmChannels, maxTdmToDanteChannels);
        }

        [ImportingConstructor]
        private LdeCurrentConfigurationProvider(IProvidesLiveDanteExpansionVirtualTieLineCount countProvider)
        {
            virtualTieLineCountProvider = countProvider;

            // Start with the default configuration.
            madiPortNumber = MadiPortNumberSpecifier.MadiPortNumber;
            LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += NameProviderDeviceNameChanged;
            virtualTieLineCountProvider.CountChanged += VirtualTieLineCountChanged;
            // madiPortNumber must already be set here, because DefaultConfiguration reads it. The
            // field is assigned directly rather than through Store, so the starting configuration
            // raises no events and reaches no handler. It also uses zero enabled channels rather
            // than the current tie line count.
            currentConfiguration = DefaultConfiguration;
        }

        private string CurrentDeviceName
        {
            // A missing name becomes an empty string, so each configuration built here gets a
            // non-null name.
            get { return LiveDanteExpansionDeviceNameProvider.DeviceName ?? String.Empty; }
        }

        public DeviceConfiguration DefaultConfiguration
        {
            get { return new DeviceConfiguration(madiPortNumber, CurrentDeviceName, BuildChannelsConfiguration(0)); }
        }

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
            return new DeviceConfiguration(madiPortNumber, CurrentDeviceName, BuildVirtualTieLineChannelsConfiguration());
        }

        private DualDomainChannelsConfiguration BuildVirtualTieLineChannelsConfiguration()
        {
            // The tie line count is capped at 64 before the split, so any count above 64 gives the
            // same configuration as 64.
            return BuildChannelsConfiguration(Math.Min(virtualTieLineCountProvider.Count, DefaultMaxDanteToTdmChannelCount));
        }

        internal void SetEnabledChannelCount(int channelCount)
        {
            // Counts above 64 are capped at 64. The result then goes through Store like any other
            // change, so an unchanged configuration raises nothing.
            ushort enabledChannelCount =
                (ushort)Math.Min(channelCount, DefaultMaxDanteToTdmChannelCount);

            Store(new DeviceConfiguration(madiPortNumber, CurrentDeviceName, BuildChannelsConfiguration(enabledChannelCount)));
        }

        private void UpdateConfiguration()
        {
            Store(BuildConfiguration());
        }

        private void Store(DeviceConfiguration configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // An equal configuration returns early, so listeners and the handler see only real
            // changes, not repeated name or count events that produce the same result.
            if (currentConfiguration != null && currentConfiguration.Equals(configuration))
                return;

            trace.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", configuration);

            // Notifying before the assignment lets listeners act while the old configuration is
            // still current.
            OnConfigurationChanging();

            currentConfiguration = configuration;

            OnConfigurationChanged();
        }

        /// <summary>
        /// An <see cref="IHandlesDualDomainConfiguation"/> implementing class can attach itself to this class as
        /// configuration handler and be assured that it will receive configuration changing and changed calls.
        /// </summary>
        /// <param name="handler"> </param>
        internal void AttachConfigurationHandler(IHandlesDualDomainConfiguation handler)
        {
            // Only the first handler is kept. Any later attach, including a second attach of the
            // same handler, is logged as a warning and ignored.
            if (configurationHandler != null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                      "An attempt was made to attach multiple configuration handlers.");
                return;
            }

            configurationHandler = handler;
        }

        public event EventHandler ConfigurationChanging;

        private void OnConfigurationChanging()
        {
            ConfigurationChanging?.Invoke(this, EventArgs.Empty);

            // Event subscribers are notified before the handler, and the handler receives the old
            // configuration here.
            configurationHandler?.HandleConfigurationChanging(currentConfiguration);
        }

        public event EventHandler ConfigurationChanged;

        private void OnConfigurationChanged()
        {
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);

            // currentConfiguration now holds the new value, so the handler and anything it calls
            // that reads CurrentConfiguration see the same configuration.
            configurationHandler?.HandleConfigurationChanged(currentConfiguration);
        }

        private const ushort DefaultMaxDanteToTdmChannelCount = 64;
        private const ushort DefaultDanteToTdmChannelCount = 0;
        private IHandlesDualDomainConfiguation configurationHandler;
        private DeviceConfiguration currentConfiguration;
        private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;
        /// <summary>
        /// Read once from MadiPortNumberSpecifier in the constructor and reused in every
        /// configuration built afterwards.
        /// </summary>
        private readonly int madiPortNumber;

        private void NameProviderDeviceNameChanged(object sender, EventArgs e)
        {
            UpdateConfiguration();
        }

        private void VirtualTieLineCountChanged(object sender, EventArgs e)
        {
            UpdateConfiguration();
        }

        #region IProvidesDualDomainDevices

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
        {
            // Only one device is described, so any port other than the current configuration's TDM
            // port yields null.
            if (tdmPortNumber != ((ISpecifiesDualDomainDevice)CurrentConfiguration).TdmPortNumber)
                return null;

            return CurrentConfiguration;
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
        {
            // The static string.Equals compares ordinally and case-sensitively, and any mismatch
            // yields null.
            if (!string.Equals(deviceName, CurrentConfiguration.DeviceName))
                return null;

            return CurrentConfiguration;
        }

        #endregion
    }
}
