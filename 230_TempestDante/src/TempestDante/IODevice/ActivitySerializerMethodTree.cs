namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Integration point between the environment and the ConMon client. Registers the messaging gateway and the
    /// current client as services of the environment.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(MenuFactoryMethodTree))]
    internal sealed class ActivitySerializerMethodTree : IPartImportsSatisfiedNotification, MenuFactoryMethodTree
    {
        /// <summary>
        /// Integration environment transceiver pool.
        /// </summary>
        private readonly RenraTroMessagingGateway environmentTransceiverPool;

        /// <summary>
        /// Inner integration which also receives the current client.
        /// </summary>
        private readonly FunctionScopeMethodTree innerIntegrator;

        /// <summary>
        /// Context for this class.
        /// </summary>
        [Import]
        private IEnvironment environment;

        /// <summary>
        /// Backing field for <see cref="ConMonClient"/>.
        /// </summary>
        private Client conMonClient;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ActivitySerializerMethodTree"/> class.
        /// </summary>
        private ActivitySerializerMethodTree()
        {
            // Both objects are created eagerly so the read-only accessors below never see null.
            this.environmentTransceiverPool = new RenraTroMessagingGateway();
            this.innerIntegrator = new FunctionScopeMethodTree();
        }

        #region Interface implementations

        /// <summary>
        /// <see cref="IPartImportsSatisfiedNotification"/> implementation.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Runs after MEF has set the environment field, which ReplaceDomain asserts is
            // non-null; registering earlier would fail that assert.
            this.ReplaceDomain.Services.Register(this.ReduceAddin);
        }

        #endregion

        #region Implementation of MenuFactoryMethodTree

        /// <summary>
        /// Gets the current client.
        /// </summary>
        public Client ConMonClient
        {
            get
            {
                return this.conMonClient;
            }

            private set
            {
                this.conMonClient = value;
            }
        }

        /// <summary>
        /// Gets whether channel subscriptions are to be configured.
        /// </summary>
        public bool OrderMenu => !this.innerIntegrator.ListStream;

        /// <summary>
        /// Sets the current client.
        /// </summary>
        void MenuFactoryMethodTree.CopyConnection(Client client)
        {
            // The client is stored before being passed on and registered, so the inner integrator
            // and environment services both receive the same instance.
            this.ConMonClient = client;
            ((MenuFactoryMethodTree)this.innerIntegrator)?.CopyConnection(this.ConMonClient);
            this.ReplaceDomain.Services.Register(client);
        }

        #endregion

        /// <summary>
        /// Gets the environment transceiver pool.
        /// </summary>
        public RenraTroMessagingGateway ReduceAddin
        {
            get
            {
                var value = this.environmentTransceiverPool;
                PriroraAssert.Assert(value != null);
                return value;
            }
        }

        /// <summary>
        /// Gets the integration environment.
        /// </summary>
        public IEnvironment ReplaceDomain
        {
            get
            {
                var result = this.environment;
                PriroraAssert.Assert(result != null);
                return result;
            }
        }
    }
}
