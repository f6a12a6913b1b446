/*
 * Sets up the shared environment that device drivers are integrated into. MEF injects the
 * environment, and OnImportsSatisfied registers three messaging gateways in its services. A later
 * ClearView call stores the monitoring client, passes it to the production configurator for
 * monitoring requests and subscriptions, and registers it as a service as well.
 * ServerSettingsToolboxSite reads SelectQueue, AllocateImage and ConMonClient from this shared
 * instance while integrating drivers.
 */
using System.ComponentModel.Composition;

using PRIRORA.IODevice;

using PRIRORA.DanteDotNet.ConMon;

using PRIRORA.WelveZo.Device;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.DanteZenbeniaVendor.Device;

using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// A component to configure a DANTE environment appropriately.
    /// </summary>
    /// 
    [Export(typeof(FileAttributeActivityQueue))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ProcessTokenToolboxSite : IPartImportsSatisfiedNotification, FileAttributeActivityQueue
    {
        /// <summary>
        /// Set by MEF before OnImportsSatisfied runs; until then it is null, which SelectQueue
        /// asserts against.
        /// </summary>
        [Import]
        IEnvironment _IEnvironment;

        #region CONSTRUCTOR
        /// <summary>
        /// Constructs a <see cref="ProcessTokenToolboxSite"/>.
        /// Should only be constructed by MEF, and be a shared instance.
        /// </summary>
        /// 
        private ProcessTokenToolboxSite()
        {
            _RenraTroMessagingGateway = new RenraTroMessagingGateway();
            _BrineLinConMonMessagingGateway = new BrineLinConMonMessagingGateway();

            _ZenbeniaConMonMessagingGateway = new ZenbeniaConMonMessagingGateway();
            // The production configurator is created here rather than imported, so this instance
            // alone forwards clients to it.
            _ProductionServicesConfigurator = new ToolboxLoaderToolboxSite();
        }
        #endregion CONSTRUCTOR


        #region Properties

        /// <summary>
        /// Null until ClearView is called. Per-device transmitter subscriptions dereference it, so
        /// ClearView must run before any driver is integrated while AllocateImage is true.
        /// </summary>
        public Client ConMonClient
        {
            get;
            private set;
        }

        /// <summary>
        /// True exactly when the production configurator does not subscribe globally to all
        /// transmitters, so drivers need per-device subscriptions instead.
        /// </summary>
        public bool AllocateImage
        {
            get { return !_ProductionServicesConfigurator.PublishView; }
        }

        public IEnvironment SelectQueue
        {
            get
            {
                var environment = _IEnvironment;
                PriroraAssert.Assert(environment != null);

                return environment;
            }
        }

        #endregion Properties

        #region Implementation of IPartImportsSatisfiedNotification
        /// <summary>
        /// Called by MEF once the environment import is set, which is why the gateways can be
        /// registered here and not in the constructor.
        /// </summary>
        public void OnImportsSatisfied()
        {
            ((IEnvironment) SelectQueue).Services.Register(_RenraTroMessagingGateway);
            ((IEnvironment) SelectQueue).Services.Register(_BrineLinConMonMessagingGateway);

            ((IEnvironment) SelectQueue).Services.Register(_ZenbeniaConMonMessagingGateway);
        }
        #endregion

        #region Implementation of FileAttributeActivityQueue
        void FileAttributeActivityQueue.ClearView(Client message)
        {
            // Each call replaces the stored client. The configurator then sets up monitoring on it
            // before it is registered as a service.
            ConMonClient = message;

            ((FileAttributeActivityQueue) _ProductionServicesConfigurator)
                ?.ClearView(ConMonClient);

            ((IEnvironment) SelectQueue).Services.Register(message);
        }
        #endregion

        readonly RenraTroMessagingGateway _RenraTroMessagingGateway;
        readonly BrineLinConMonMessagingGateway _BrineLinConMonMessagingGateway;
        readonly ZenbeniaConMonMessagingGateway _ZenbeniaConMonMessagingGateway;
        readonly ToolboxLoaderToolboxSite _ProductionServicesConfigurator;
    }
}
