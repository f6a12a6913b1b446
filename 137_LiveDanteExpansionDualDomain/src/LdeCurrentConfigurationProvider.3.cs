/*
 * Holds the one current dual-domain device configuration (MADI port number, device name and tx/rx
 * channel split) and rebuilds it when the device name or the virtual tie line count changes. The
 * constructor subscribes to both change events and starts from the zero-tie-line default. Every
 * rebuild goes through StoreConfiguration. It ignores a configuration equal to the current one.
 * Otherwise it raises ConfigurationChanging, swaps the value and raises ConfigurationChanged, and
 * each event also reaches the single attached handler. The two interface lookups return the
 * current configuration only when the port number or device name matches, and null otherwise.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class LdeCurrentConfigurationProvider : IProvidesDualDomainDevices
    {
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information);

        [ImportingConstructor]
        LdeCurrentConfigurationProvider(IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider)
        {
            this.virtualTieLineCountProvider = virtualTieLineCountProvider;
            // Read once here; the port number in every configuration built later is this copied
            // value.
            madiPortNumber = MadiPortNumberSpecifier.MadiPortNumber;

            // The name comes from a static provider, so a name change anywhere triggers a rebuild
            // here.
            LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += HandleDeviceNameChanged;

            this.virtualTieLineCountProvider.CountChanged += HandleVirtualTieLineCountChanged;

            // Assigned directly rather than through StoreConfiguration, so no events fire for the
            // initial value. The default uses zero tie lines rather than the provider's count
            // until a change event or SetVirtualTieLineCount replaces it.
            currentConfiguration = DefaultConfiguration;
        }

        const ushort MaxChannelCount = 64;
        const ushort NoChannels = 0;
        #region Config Provider

        readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;
        readonly int madiPortNumber;

        string DeviceName
        {
            get
            {
                // A null name becomes empty, so configurations never carry a null device name.
                return LiveDanteExpansionDeviceNameProvider.DeviceName ?? string.Empty;
            }
        }

        public DeviceConfiguration DefaultConfiguration
        {
            get
            {
                // Each read builds a new object with zero tie lines, which gives 64 tx and 0 rx
                // channels.
                return new DeviceConfiguration(madiPortNumber, DeviceName, BuildChannelsConfiguration(0));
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

        DeviceConfiguration BuildConfigurationFromVirtualTieLines()
        {
            return new DeviceConfiguration(madiPortNumber, DeviceName, BuildChannelsConfigurationFromVirtualTieLines());
        }

        /// <summary>
        /// Tie lines take channels away from tx and become rx. For example, 0 gives tx 64 and rx 0,
        /// 16 gives tx 48 and rx 16, and 64 gives tx 0, which forces rx to 0 as well. Expects at
        /// most MaxChannelCount; both callers clamp with Math.Min first.
        /// </summary>
        static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort virtualTieLineCount)
        {
            ushort txChannelCount = (ushort)(MaxChannelCount - virtualTieLineCount);
            ushort rxChannelCount = txChannelCount == NoChannels ? NoChannels : (ushort)(MaxChannelCount - txChannelCount);

            return new DualDomainChannelsConfiguration(txChannelCount, rxChannelCount);
        }

        DualDomainChannelsConfiguration BuildChannelsConfigurationFromVirtualTieLines()
        {
            // Clamps the provider's count to 64 before the split.
            return BuildChannelsConfiguration(Math.Min(virtualTieLineCountProvider.Count, MaxChannelCount));
        }
        #endregion

        #region Public Methods

        internal void SetVirtualTieLineCount(int virtualTieLineCount)
        {
            // Clamps before narrowing to ushort, so 100 becomes 64 and yields tx 0 and rx 0. The
            // value is not kept: the next name or count change rebuilds from the provider's count
            // and replaces it.
            ushort vtlsToAdd = (ushort)Math.Min(virtualTieLineCount, MaxChannelCount);
            StoreConfiguration(new DeviceConfiguration(madiPortNumber, DeviceName, BuildChannelsConfiguration(vtlsToAdd)));
        }
        #endregion

        #region Private Methods

        void RefreshConfiguration()
        {
            StoreConfiguration(BuildConfigurationFromVirtualTieLines());
        }

        void StoreConfiguration(DeviceConfiguration configuration)
        {
            PriroraAssert.Assert(configuration != null);

            // Relies on DeviceConfiguration.Equals, so rebuilding an identical configuration
            // raises no events and reaches no handler.
            if (currentConfiguration != null && currentConfiguration.Equals(configuration))
                return;

            traceSource.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", configuration);

            // Changing runs while currentConfiguration still holds the old value, and Changed runs
            // after the swap, so listeners see old then new.
            OnConfigurationChanging();
            currentConfiguration = configuration;
            OnConfigurationChanged();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Only the first handler is kept; later attempts are logged and ignored, and there is no
        /// way to detach it.
        /// </summary>
        internal void AttachConfigurationHandler(IHandlesDualDomainConfiguation handler)
        {
            if (configurationHandler != null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to attach multiple configuration handlers.");
                return;
            }

            configurationHandler = handler;
        }
        #endregion

        #region Events

        public event EventHandler ConfigurationChanging;
        #endregion

        #region Members

        private PRIRORA.LiveDanteExpansion.DualDomain.Config.DeviceConfiguration currentConfiguration;
        private IHandlesDualDomainConfiguation configurationHandler;
        #endregion

        #region Events

        private void OnConfigurationChanging()
        {
            ConfigurationChanging?.Invoke(this, EventArgs.Empty);
            // Receives the outgoing configuration, because the field has not been replaced yet.
            configurationHandler?.HandleConfigurationChanging(currentConfiguration);
        }

        public event EventHandler ConfigurationChanged;

        private void OnConfigurationChanged()
        {
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            // Receives the newly stored configuration.
            configurationHandler?.HandleConfigurationChanged(currentConfiguration);
        }
        #endregion

        #region Private Methods

        void HandleDeviceNameChanged(object sender, EventArgs e)
        {
            RefreshConfiguration();
        }

        void HandleVirtualTieLineCountChanged(object sender, EventArgs e)
        {
            RefreshConfiguration();
        }
        #endregion

        #region Interface Implementations

        PRIRORA.DualDomainRouting.ISpecifiesDualDomainDevice PRIRORA.DualDomainRouting.IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
        {
            // Compares against the port number exposed through ISpecifiesDualDomainDevice; any
            // other port yields null.
            if (tdmPortNumber != ((PRIRORA.DualDomainRouting.ISpecifiesDualDomainDevice)CurrentConfiguration).TdmPortNumber)
                return null;

            return CurrentConfiguration;
        }

        PRIRORA.DualDomainRouting.ISpecifiesDualDomainDevice PRIRORA.DualDomainRouting.IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
        {
            // An ordinal, case-sensitive comparison; a null or differently cased name yields null.
            if (!string.Equals(deviceName, CurrentConfiguration.DeviceName))
                return null;

            return CurrentConfiguration;
        }
        #endregion
    }
}
