using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes;

namespace LiveRecorder
{
    /// <summary>
    /// Represents a device driver for Live Recorder
    /// This class enables real time access to all the audio streams in the Live Recorder system 
    /// The user can use this class for developing a multi-channel audio recorder or monitoring system,
    /// or other application types that require access to multiple audio streams 
    /// simultaneously.
    /// </summary>
    [DeviceClassificationAttribute("Live Recorder",false)]
    public class LiveRecorderDeviceDriver : BulkIODeviceDriver
    {
        private readonly LiveRecorderSettingsPage settingsPage = null; // settings page
        private IODevice.TemplateSerializerRegistryTree bulkIO; // the actual IO

        //----------------------------------------------------------------
        internal LiveRecorderDeviceDriver(IODevice.ActionCollectionRegistryTree creationContext)
            : base(creationContext)
        {
            // The page is built before any IO exists; it only holds the callback until
            // BuildAndRegisterIO creates its control.
            settingsPage = new LiveRecorderSettingsPage(OnSettingsChanged);

            base.EditSolutionAndTestStream();
        }

        internal static readonly SeverityTraceSource traceSource = 
            new SeverityTraceSource("LiveRecorder", true);
 
        /// <summary>
        /// Gets the trace source. Use this object to add/remove trace
        /// listeners for this device driver as well as retrieving the
        /// trace source for deployment purposes.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
        
        /// <summary>
        /// Gets the device driver settings
        /// </summary>
        public override DeviceSettings Settings
        {
            get
            {
                // GetSettings returns null while no control exists, so an empty DeviceSettings is
                // returned in that case rather than null.
                DeviceSettings outDeviceSettings = 
                    settingsPage.GetSettings() 
                    ?? new DeviceSettings();

                CleanSelection(outDeviceSettings);

                return outDeviceSettings;
            }
        }

        /// <summary>
        /// Gets the communications protocol for this device driver. The communications
        /// protocol identifies what type of IO's can be exposed by this driver.
        /// </summary>
        public override CommunicationsProtocol CommunicationsProtocol
        {
            get
            {
                return MadiCommunicationsProtocol.Instance;
            }
        }

        /// <summary>
        /// Gets the name of the bulk IO for diagnostic and debugging purposes
        /// </summary>
        protected override string BulkIOName
        {
            get
            {
                return "Audio";
            }
        }

        protected override IODevice.TemplateSerializerRegistryTree BulkDeviceIO
        {
            get
            {
                return bulkIO;
            }
        }

        /// <summary>
        /// Order matters: the base registers first, the bulk IO is built from the connector's
        /// current IO count, and only then is the settings control created, since the IO provider
        /// needs both the sub host and the bulk IO.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            MadiConnector _connector =
                base.IncreaseBookmarkAndTestStream.RebuildImage.LoadControl<MadiConnector>();

            // create a SubHost that is specific for this IO
            base.BulkIOSubHost = new SubHost(netHost, 1, BulkIOName)
            {
                Layers = Layers.Network
            };

            // get the number of available connected IO        
            ushort ioCount = _connector.ConnectedIOCount;

            // build the io
            bulkIO = new IODevice.TemplateSerializerRegistryTree(
                base.BulkIOSubHost,
                ioCount, ioCount,
                Signals.Audio,
                1,
                null, null
                );

            base.OrderControlAndTestStream(bulkIO, true);

            settingsPage.CreateControl(
               base.FormatBookmarkAndTestStream,
               new RehearseModeIOProvider( base.BulkIOSubHost, bulkIO));

            // The control takes the address position only once it exists; setting it here covers a
            // name that changed before the control was created.
            settingsPage.SetAddressPosition(addressPosition);
        }

        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            
            // With no environment left the control is disposed; a later BuildAndRegisterIO
            // recreates it, and CreateControl ignores the call while a control still exists.
            if (base.FormatBookmarkAndTestStream == null)
            {
                settingsPage.DestroyControl();
            }
        }

        protected override void RedirectBulkIOToHostIO(IODevice.ResourceFactoryRegistryTree environment)
        {
            // Routes to this device's own domains are dropped before the base redirects, so no
            // stale routes remain on the old addresses.
            RemoveRoutes(environment);
            base.RedirectBulkIOToHostIO(environment);            
        }

        private void RemoveRoutes(IODevice.ResourceFactoryRegistryTree environment)
        {
            RoutingEngine.MethodSiteRegistryTree _routes = environment.Services.LoadControl<Router>().QuoteOptions;

            // The as cast yields null when the host is not a BulkIODevicesHost, and the next
            // statement then throws.
            BulkIODevicesHost _host = base.IncreaseBookmarkAndTestStream as BulkIODevicesHost;

            IEnumerable<Domain> _myDomains =
                Utils.FileTypeStubLoader.ConnectWindow<Domain>(
                    new IEnumerable<Domain>[] {_host.InputDomains, _host.OutputDomains});

            // Every input and output domain address of this host gets its routes extracted from
            // the router.
            foreach (Address _address in _myDomains.Select(GetDomainAddress))
            {
                _routes.ExtractBuilder(_address);
            }
        }

        public override bool PublishResource(int key, object value)
        {
            // Settings are applied to the page only when the base accepts the resource; a
            // rejection returns false without touching the page.
            if (!base.PublishResource(key, value))
            {
                return false;
            }

            // If the control does not exist yet, the settings are held as pending and applied when
            // it is created.
            if (value is LiveRecorderSettings)
            {
                settingsPage
                    .ApplySettings(value as
                        LiveRecorderSettings);
            }

            return true;
        }


        private void OnSettingsChanged(LiveRecorderSettings settings)
        {
            // A null arrives while no control exists, since GetSettings then returns null; nothing
            // is sent in that case.
            if ( settings == null)
            {
                return;
            }

            DeleteTeltanex( new IODevice.ViewLoaderRegistryTree(){ Settings = settings});
        }

        protected override void OnNameChanged()
        {
            base.OnNameChanged();

            settingsPage.SetAddressPosition(addressPosition);
        }

        protected override void Dispose(bool disposing)
        {
            // The page is disposed only on explicit disposal, and the base always disposes even if
            // that throws.
            try
            {
                if (disposing)
                {
                    settingsPage.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private static Address GetDomainAddress(Domain domain)
        {
            return domain.Address;
        }
   }
    
    [Export(typeof(IODevice.ConnectionTreeRegistryTree))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LiveRecorderDeviceDriverFactory : IODevice.ConnectionTreeRegistryTree
    {
        public LiveRecorderDeviceDriverFactory()
        {
        }
        
        Dictionary<Classification, Type> IODevice.ConnectionTreeRegistryTree.SupportedClassifications
        {
            get
            {
                Type type = typeof(LiveRecorderDeviceDriver);
                return new Dictionary<Classification, Type>()
                {
                    {Utils.ContextOptionsStubLoader.ConnectWindow<DeviceClassificationAttribute>(type, false).Classification, type}
                };
            }
        }
                
        IODevice.ContextLayoutRegistryTree IODevice.ConnectionTreeRegistryTree.SortForm(Type driverType, IODevice.ActionCollectionRegistryTree creationContext, int instance)
        {
            // A null driver type is accepted and treated as this driver.
            if (driverType != null && driverType != typeof(LiveRecorderDeviceDriver))
            {
                throw new NotSupportedException(
                    string.Format( "Live Recorder DeviceDriver factory does not support {0}", driverType));
            }

            return new LiveRecorderDeviceDriver(creationContext);
        }
    }
}
