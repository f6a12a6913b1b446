/*
 * Holds the single LDE device configuration and rebuilds it whenever the device name or the
 * virtual tie line count changes. Each configuration combines three things: the MADI port number
 * read once at construction, the current device name, and a channel split derived from the tie
 * line count capped at 64. StoreConfiguration ignores a configuration equal to the current one.
 * Otherwise it raises ConfigurationChanging, swaps the value and raises ConfigurationChanged, and
 * notifies the attached handler after each event. Lookups by TDM port or device name return the
 * configuration only on an exact match.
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
    /// Provides the configuration for the current LiveDanteExpansion device based on the number of
    /// virtual tie lines required.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeCurrentConfigurationProvider : IProvidesDualDomainDevices
    {
        [ImportingConstructor]
        private LdeCurrentConfigurationProvider(
            IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCount)
        {
            this.virtualTieLineCount = virtualTieLineCount;
            madiPortNumber = MadiPortNumberSpecifier.MadiPortNumber;
            // Both subscriptions route to RefreshConfiguration, so either change rebuilds the
            // whole configuration from the current name and count.
            LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += HandleDeviceNameChanged;
            this.virtualTieLineCount.CountChanged += HandleCountChanged;
            // Starts from the zero-count default rather than the current count, and sets the field
            // directly so no events fire during construction. The count is first used on the next
            // name or count change.
            currentConfiguration = DefaultConfiguration;
        }

        private const ushort MaxChannels = 64;
        private const ushort NoChannels = 0;
        private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCount;
        private readonly int madiPortNumber;
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource(
                "LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information);
        /// <summary>
        /// Splits 64 channels by tie line count: the first value is 64 minus count and the second
        /// is count, except that both are zero when the first reaches zero. Examples: 0 gives (64,
        /// 0), 10 gives (54, 10) and 64 gives (0, 0). Callers cap count at 64 first, because a
        /// larger value would wrap the ushort subtraction.
        /// </summary>
        private static DualDomainChannelsConfiguration ChannelsForVirtualTieLines(ushort count)
        {
            ushort g = (ushort) (MaxChannels - count);
            ushort h = g == NoChannels ? (ushort)0 : (ushort)(MaxChannels - g);
            return new DualDomainChannelsConfiguration(g, h);
        }

        private string CurrentDeviceName
        {
            // A null name becomes empty, so built configurations never carry a null name.
            get { return LiveDanteExpansionDeviceNameProvider.DeviceName ?? String.Empty; }
        }

        public DeviceConfiguration DefaultConfiguration
        {
            // Builds a new object on each read, with the current name and the zero-count split
            // (64, 0).
            get { return new DeviceConfiguration(madiPortNumber, CurrentDeviceName, ChannelsForVirtualTieLines(NoChannels)); }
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
            return new DeviceConfiguration(madiPortNumber, CurrentDeviceName, CurrentChannels());
        }

        private DualDomainChannelsConfiguration CurrentChannels()
        {
            return ChannelsForVirtualTieLines(Math.Min(virtualTieLineCount.Count, MaxChannels));
        }

        internal void SetVirtualTieLineCount(int count)
        {
            // Uses the given count instead of the provider's Count, so the stored configuration
            // can differ from the provider until the next CountChanged refresh; values above 64
            // are capped at 64.
            ushort g = (ushort)Math.Min(count, MaxChannels);

            StoreConfiguration(new DeviceConfiguration(madiPortNumber, CurrentDeviceName, ChannelsForVirtualTieLines(g)));
        }

        private void RefreshConfiguration()
        {
            StoreConfiguration(BuildConfiguration());
        }

        private void StoreConfiguration(DeviceConfiguration configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // Skipping equal configurations means a refresh with unchanged name and count raises
            // no events.
            if (currentConfiguration != null && currentConfiguration.Equals(configuration))
            {
                return;
            }

            Log.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", configuration);
            // Order matters: Changing listeners see the old value in currentConfiguration, and
            // Changed listeners see the new one.
            OnConfigurationChanging();
            currentConfiguration = configuration;
            OnConfigurationChanged();
        }

        // NOTE: The current implementation only supports a single attachment.
        internal void AttachConfigurationHandler(IHandlesDualDomainConfiguation handler)
        {
            if (configurationHandler != null)
            {
                Log.TraceEvent(TraceEventType.Warning, 0,
                    "An attempt was made to attach multiple configuration handlers.");
                return;
            }

            configurationHandler = handler;
        }

        private IHandlesDualDomainConfiguation configurationHandler;

        /// <summary>
        ///  Occurs directly before <see cref="ConfigurationChanged"/>.
        /// </summary>
        public event EventHandler ConfigurationChanging;

        private void OnConfigurationChanging()
        {
            // Event subscribers run before the attached handler, and both still see the old
            // configuration.
            ConfigurationChanging?.Invoke(this, EventArgs.Empty);
            configurationHandler?.HandleConfigurationChanging(currentConfiguration);
        }

        private DeviceConfiguration currentConfiguration;

        public event EventHandler ConfigurationChanged;

        private void OnConfigurationChanged()
        {
            // The new configuration is already stored, so the subscribers and the handler both
            // receive it.
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            configurationHandler?.HandleConfigurationChanged(currentConfiguration);
        }

        private void HandleDeviceNameChanged(object sender, EventArgs e)
        {
            RefreshConfiguration();
        }

        private void HandleCountChanged(object sender, EventArgs e)
        {
            RefreshConfiguration();
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
        {
            // Only one device is provided, so any other port number yields null.
            if (tdmPortNumber != ((ISpecifiesDualDomainDevice)CurrentConfiguration).TdmPortNumber)
            {
                return null;
            }

            return CurrentConfiguration;
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
        {
            // String.Equals compares ordinally and case-sensitively, so a name that differs only
            // in case yields null.
            if (!String.Equals(deviceName, CurrentConfiguration.DeviceName))
            {
                return null;
            }

            return CurrentConfiguration;
        }
    }
}
