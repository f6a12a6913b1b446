/*
 * Holds the single current dual domain configuration for the Live Dante Expansion MADI port and
 * exposes it to routing as the only device. The configuration is seeded with zero tie lines. It is
 * rebuilt from the device name and the virtual tie line count whenever either changes, or from an
 * explicit count through ExitServer. StoreConfiguration ignores an equal configuration; otherwise
 * it notifies event subscribers and the one attached handler both before and after replacing the
 * stored value.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class TeltanexInvokerMethodTree : IProvidesDualDomainDevices
    {
        #region Fields

        /// <summary>
        /// Seeded in the constructor, so it is non-null from then on.
        /// </summary>
        DeviceConfiguration currentConfiguration = null;

        /// <summary>
        /// Holds at most one handler, set by BuildTextFile; later attempts are ignored with a
        /// warning.
        /// </summary>
        IHandlesDualDomainConfiguation configurationHandler;

        const ushort MaximumChannels = 64;

        const ushort NoChannels = default( ushort );
        readonly IProvidesLiveDanteExpansionVirtualTieLineCount tieLineCountProvider;
        readonly int madiPortNumber;

        #endregion

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource( "LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider",
                SourceLevels.Information );

        /// <summary>
        /// Expects a count of at most 64, so callers clamp first. A larger value would wrap the
        /// ushort subtraction.
        /// </summary>
        static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort tieLineCount)
        {
            ushort kMaximumNetworkChannels = (ushort)(MaximumChannels - tieLineCount);

            // Example: 16 tie lines give 48 network and 16 accessible channels, and 0 give 64 and
            // 0. For 64, network is 0, and the zero check forces accessible to 0 instead of 64.
            ushort kMaximumAccessibleChannels = kMaximumNetworkChannels == 0 ? default( ushort ) :
                (ushort)(MaximumChannels - kMaximumNetworkChannels);

            return new DualDomainChannelsConfiguration(
                kMaximumNetworkChannels, kMaximumAccessibleChannels );
        }

        #region Constructors

        [ImportingConstructor]
        TeltanexInvokerMethodTree( IProvidesLiveDanteExpansionVirtualTieLineCount countProvider )
        {
            tieLineCountProvider = countProvider;

            // Read once and reused for every configuration this instance builds.
            madiPortNumber = MadiPortNumberSpecifier.MadiPortNumber;

            // A name change rebuilds from the tie line count, so any count previously set through
            // ExitServer is replaced.
            LiveDanteExpansionDeviceNameProvider.DeviceNameChanged +=
                HandleDeviceNameChanged;

            tieLineCountProvider.CountChanged += HandleTieLineCountChanged;

            // Seeds the field directly instead of through StoreConfiguration, so no events or
            // handler calls fire for the initial value.
            currentConfiguration = OrderFunction;
        }

        #endregion

        #region Helpers

        string CurrentDeviceName
        {
            // A null name becomes empty, so configurations always receive a non-null name.
            get { return LiveDanteExpansionDeviceNameProvider.DeviceName ?? String.Empty; }
        }

        #endregion

        #region Exposed Interface

        #region Properties

        public DeviceConfiguration OrderFunction
        {
            // Builds a new zero tie line configuration (64 network, 0 accessible) on every read,
            // using the current name; it does not reflect the stored configuration.
            get { return new DeviceConfiguration( madiPortNumber, CurrentDeviceName, BuildChannelsConfiguration( 0 ) ); }
        }

        public DeviceConfiguration EnableSelection
        {
            get
            {
                PriroraAssert.Assert( currentConfiguration != null );
                return currentConfiguration;
            }
        }

        #endregion

        #endregion

        #region Private Interface

        #region Properties

        DeviceConfiguration BuildConfigurationFromTieLineCount()
        {
            return new DeviceConfiguration( madiPortNumber, CurrentDeviceName, BuildChannelsConfigurationFromTieLineCount() );
        }

        /// <summary>
        /// The provider's count is capped at 64; for example, 80 is treated as 64, giving 0 network
        /// and 0 accessible channels.
        /// </summary>
        DualDomainChannelsConfiguration BuildChannelsConfigurationFromTieLineCount()
        {
            return BuildChannelsConfiguration(
                Math.Min( tieLineCountProvider.Count, (ushort)MaximumChannels ) );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses the count, capped at 64, as the tie line argument; for example, 10 gives 54 network
        /// and 10 accessible channels. The next name or tie line change overwrites it.
        /// </summary>
        internal void ExitServer( int channelCount )
        {
            var networkChannels = (ushort)Math.Min( channelCount, MaximumChannels );

            StoreConfiguration( new DeviceConfiguration( madiPortNumber, CurrentDeviceName,
                BuildChannelsConfiguration( networkChannels ) ) );
        }

        void RefreshConfiguration()
        {
            StoreConfiguration( BuildConfigurationFromTieLineCount() );
        }

        void StoreConfiguration(DeviceConfiguration configuration)
        {
            PriroraAssert.Assert( configuration != null );

            // The equality check keeps repeated refreshes with unchanged inputs from firing any
            // notifications.
            if( currentConfiguration != null && currentConfiguration.Equals( configuration ) )
            {
                return;
            }

            trace.TraceEvent( TraceEventType.Information, 0,
                                        "Storing {0}.", configuration );

            // Changing notifications run while the field still holds the outgoing configuration;
            // changed notifications run after it holds the new one.
            RaiseConfigurationChanging();

            currentConfiguration = configuration;

            RaiseConfigurationChanged();
        }

        #endregion

        #region Events

        public event EventHandler messageCount;
        void RaiseConfigurationChanging()
        {
            messageCount?.Invoke( this, EventArgs.Empty );
            configurationHandler?.HandleConfigurationChanging(currentConfiguration);
        }

        #endregion

        #endregion

	    #region Internal Interface

        /// <summary>
        /// A second call logs a warning and keeps the first handler.
        /// </summary>
        internal void BuildTextFile( IHandlesDualDomainConfiguation handler )
        {
            if (configurationHandler != null)
            {
                trace.TraceEvent( TraceEventType.Warning, 0,
                                              "An attempt was made to attach multiple configuration handlers." );

                return;

            }
            configurationHandler = handler;
        }

	    #endregion

        #region Events
        public event EventHandler ConfigurationChanged;

        void RaiseConfigurationChanged()
        {
            // Event subscribers run before the handler, so QueueResolverMethodTree publishes from
            // its subscription before FileEditorMethodTree's handler runs.
            ConfigurationChanged?.Invoke(this, EventArgs.Empty);

            configurationHandler?.HandleConfigurationChanged( currentConfiguration );
        }

        void HandleDeviceNameChanged(object sender, EventArgs e)
        {
            RefreshConfiguration();
        }

        void HandleTieLineCountChanged(object sender, EventArgs e)
        {
            RefreshConfiguration();
        }

        #endregion

        #region IProvidesDualDomainDevices Members

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber( int tdmPortNumber )
        {
            // Only the stored configuration's TDM port matches; any other port number gets null.
            var madiNumber = ((ISpecifiesDualDomainDevice)EnableSelection).TdmPortNumber;

            if( tdmPortNumber != madiNumber )
            {
                return null;
            }
            return EnableSelection;
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice( string name )
        {
            string deviceName = EnableSelection.DeviceName;

            // An ordinal, case-sensitive comparison; any other name gets null.
            if( !String.Equals( name, deviceName ) )
            {
                return null;
            }
            return EnableSelection;
        }

        #endregion
    }
}
