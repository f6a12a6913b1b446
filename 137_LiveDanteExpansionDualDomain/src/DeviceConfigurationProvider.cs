/*
 * Builds and publishes the single LDE device configuration, made of the MADI port number, the
 * device name and the split of the 64 MADI channels between VTLs and plain MADI use. It starts
 * from a default with no VTLs. When the name or VTL count provider signals a change, it rebuilds
 * the configuration. Only if the rebuilt one differs from the current one does it raise
 * ConfigurationChanging, swap the value in, and then raise ConfigurationChanged. The two lookup
 * methods return the current configuration only when the asked TDM port or device name matches it,
 * and otherwise return null.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class DeviceConfigurationProvider : IProvidesDualDomainDevices
    {
        /// <summary>
        /// Channel count of the MADI port: the cap on the VTL count and the base of the channel
        /// split.
        /// </summary>
        const ushort totalCount = 64;
        /// <summary>
        /// Start channel used when no MADI channels remain for this device.
        /// </summary>
        const ushort minimumCount = 0;

        readonly IProvidesLiveDanteExpansionDeviceName deviceNameProvider;
        readonly IProvidesLiveDanteExpansionVirtualTieLineCount vtlCountProvider;
        readonly int madiPortNumber;
        /// <summary>
        /// Set to the default in the constructor and replaced only through Store, so it is not null
        /// once construction ends.
        /// </summary>
        DeviceConfiguration currentConfiguration;

        #region Changed Handlers

        public event EventHandler ConfigurationChanging
        {
            add { configurationChanging += value; }
            remove { configurationChanging -= value; }
        }
        EventHandler configurationChanging;

        void OnConfigurationChanging()
        {
            this.configurationChanging?.Invoke( this , EventArgs.Empty );
        }

        public event EventHandler<DualDomainRoutingConfigurationEventArgs> ConfigurationChanged
        {
            add { configurationChanged += value; }
            remove { configurationChanged -= value; }
        }
        EventHandler<DualDomainRoutingConfigurationEventArgs> configurationChanged;

        void OnConfigurationChanged()
        {
            this.configurationChanged?.Invoke( this , new DualDomainRoutingConfigurationEventArgs( this.currentConfiguration ) );
        }

        #endregion

        #region Config Management
        /// <summary>
        /// VTLs take the start of the port and the remainder follows them. For example, 24 VTLs
        /// give 40 channels from 24, and 0 VTLs give 64 channels from 0. 64 VTLs give 0 channels,
        /// and the start is set to minimumCount instead of 64. Callers pass at most 64.
        /// </summary>
        static DualDomainChannelsConfiguration MakeChannelsConfiguration( ushort virtualTieLineCount )
        {
            // the MADI channels left over by the VTLs are placed at the end of the port
            ushort ourMadiChannelCount = (ushort)(totalCount - virtualTieLineCount);
            ushort madiPortFrom = ourMadiChannelCount == 0 ? minimumCount : (ushort)(totalCount - ourMadiChannelCount);

            return new DualDomainChannelsConfiguration( ourMadiChannelCount , madiPortFrom );
        }

        /// <summary>
        /// A null name from the provider becomes an empty string, so stored configurations and name
        /// lookups compare against "" rather than null.
        /// </summary>
        string ConfiguredDeviceName { get { return this.deviceNameProvider.DeviceName ?? string.Empty; } }

        /// <summary>
        /// Builds a new object on each read, always with zero VTLs whatever count is currently
        /// declared.
        /// </summary>
        public DeviceConfiguration DefaultConfiguration
        {
            get
            {
                DeviceConfiguration configuration = new DeviceConfiguration( this.madiPortNumber );

                // name is as per configuration
                configuration.DeviceName = ConfiguredDeviceName;

                // default: no VTLs
                configuration.ChannelsConfiguration = MakeChannelsConfiguration( 0 );

                return configuration;
            }
        }

        /// <summary>
        /// Returns the stored object itself, which listeners of ConfigurationChanged also receive.
        /// </summary>
        public DeviceConfiguration CurrentConfiguration { get { return this.currentConfiguration; } }

        /// <summary>
        /// Unlike DefaultConfiguration, this reads the VTL count actually declared by the count
        /// provider.
        /// </summary>
        DeviceConfiguration BuildConfiguration()
        {
            DeviceConfiguration configuration = new DeviceConfiguration( this.madiPortNumber );

            // name is as per configuration
            configuration.DeviceName = ConfiguredDeviceName;

            // make VTL count
            configuration.ChannelsConfiguration = BuildChannelsConfiguration();

            return configuration;
        }

        /// <summary>
        /// A declared count above 64 is clamped first, so 80 declared VTLs yield 64 VTLs and zero
        /// MADI channels.
        /// </summary>
        DualDomainChannelsConfiguration BuildChannelsConfiguration()
        {
            // obtain declared VTL count, but do not allow >64 DDR to be set up

            ushort declaredVirtualTieLines = Math.Min( this.vtlCountProvider.Count , totalCount );

            return MakeChannelsConfiguration( declaredVirtualTieLines );
        }
        #endregion

        #region Deployment
        void Republish()
        {
            Store( this.BuildConfiguration() );
        }

        void Store( DeviceConfiguration configuration )
        {
            // An unchanged rebuild, judged by DeviceConfiguration.Equals, raises neither event, so
            // routes are not cached and the driver is not reapplied for nothing.
            if (this.currentConfiguration != null && this.currentConfiguration.Equals( configuration )) return;

            // store config
            SeverityTraces.SystemEventTrace.TraceEvent( TraceEventType.Information , 0 , "Storing {0}." , configuration );

            // Raised while the old configuration is still current, so listeners such as the route
            // remaker can snapshot state before the swap.
            this.OnConfigurationChanging();

            this.currentConfiguration = configuration;
            this.OnConfigurationChanged();
        }
        #endregion

        #region Event Handlers
        void OnDeviceNameChanged( object sender , EventArgs e ) { this.Republish(); }

        void OnCountChanged( object sender , EventArgs e ) { this.Republish(); }
        #endregion

        #region Construction

        /// <summary>
        /// The constructor subscribes to name and count changes. It stores the default
        /// configuration without raising events, so the declared VTL count takes effect only on the
        /// first CountChanged or DeviceNameChanged that produces a different configuration.
        /// </summary>
        [ImportingConstructor]
        DeviceConfigurationProvider( MadiPortNumberSpecifier portNumberSpecifier , IProvidesLiveDanteExpansionDeviceName deviceNameProvider , IProvidesLiveDanteExpansionVirtualTieLineCount vtlCountProvider )
        {
            this.deviceNameProvider = deviceNameProvider;
            this.vtlCountProvider = vtlCountProvider;

            this.madiPortNumber = portNumberSpecifier.MadiPortNumber;

            // listen for name/count changes
            this.deviceNameProvider.DeviceNameChanged += OnDeviceNameChanged;
            this.vtlCountProvider.CountChanged += OnCountChanged;

            // start with the default configuration
            this.currentConfiguration = this.DefaultConfiguration;
        }
        #endregion

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber( int tdmPortNumber )
        {
            // The cast reaches TdmPortNumber through the ISpecifiesDualDomainDevice interface. A
            // different port yields null.
            if (tdmPortNumber != ((ISpecifiesDualDomainDevice)this.CurrentConfiguration).TdmPortNumber) return null;
            return this.CurrentConfiguration;
        }

        ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice( string deviceName )
        {
            // Ordinal, case-sensitive match. A null name never matches, because the stored name is
            // at least an empty string.
            if (!string.Equals( deviceName , this.CurrentConfiguration.DeviceName )) return null;
            return this.CurrentConfiguration;
        }
    }
}
