namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using Utils;

    /// <summary>
    /// Monitors the registration of the assigned domains during rehearsal mode.
    /// </summary>
    internal sealed class BookmarkHelperPaneSite
    {
        /// <summary>
        /// The assigned paths.
        /// </summary>
        private readonly Address[] assignedPaths;

        /// <summary>
        /// Handles memory scope.
        /// </summary>
        private readonly MemoryScopePaneSite<Address> domainsMonitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkHelperPaneSite"/> class.
        /// </summary>
        /// <param name="controller">
        /// The controller.
        /// </param>
        public BookmarkHelperPaneSite(ProjectSitePaneSite controller)
        {
            // Only registrations at, or nested under, these paths are reported.
            this.assignedPaths = ToolbarStackPaneSite.RebuildNode(controller);
            
            // Addresses are queued and handed over in batches; the 1000 is passed as the batching
            // interval or size of the scope.
            this.domainsMonitor = new MemoryScopePaneSite<Address>("DomainsMonitor", AddinStackPaneSite.sessionPosition, this.ProcessBatchOfRegistrationActivity, 1000);
            AddinStackPaneSite.AttachContext.DomainRegistered += this.OnDomainRegistered;
            AddinStackPaneSite.AttachContext.DomainUnregistered += this.OnDomainUnregistered;
        }

        /// <summary>
        /// The maps to.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool MapsTo(Address address)
        {
            return this.assignedPaths.Any(path => path.EqualsOrNests(address));
        }

        /// <summary>
        /// The on domain registered.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PRIRORA.SolraLor.RegistrationEventArgs{T}"/>.
        /// </param>
        private void OnDomainRegistered(object sender, RegistrationEventArgs<Address> e)
        {
            var address = e.Item;

            if (this.MapsTo(address))
            {
                // Registration and unregistration queue the address in the same way, so a batch
                // does not say which of the two happened.
                this.domainsMonitor.DisableNode(address);
            }
        }

        /// <summary>
        /// The on domain unregistered.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="PRIRORA.SolraLor.RegistrationEventArgs{T}"/>.
        /// </param>
        private void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> e)
        {
            var address = e.Item;

            if (this.MapsTo(address))
            {
                this.domainsMonitor.DisableNode(address);
            }
        }

        /// <summary>
        /// Processes a batch of registration activity.
        /// </summary>
        /// <param name="batch">
        /// The state.
        /// </param>
        private void ProcessBatchOfRegistrationActivity(Address[] batch)
        {
            // An empty batch is traced as a warning and no event is raised.
            if (batch == null || batch.Length == 0)
            {
                AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            AddinStackPaneSite.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations", batch.Length);

            this.OnRegistrationsBatch(new StubTypePaneSite(batch));
        }

        /// <summary>
        /// The registrations state disk.
        /// </summary>
        public event EventHandler<StubTypePaneSite> idInstance;

        /// <summary>
        /// The on registrations batch.
        /// </summary>
        /// <param name="e">
        /// The state.
        /// </param>
        private void OnRegistrationsBatch(StubTypePaneSite e)
        {
            // The handler is copied first, so a subscriber that unsubscribes between the null
            // check and the call cannot cause a NullReferenceException.
            var handler = this.idInstance;

            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
