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

    /// <summary>A stub settings token.</summary>
    internal sealed class StubSettingsAspectToken
    {
        /// <summary>The query ID.</summary>
        private readonly Address[] queryID;

        /// <summary>The active font.</summary>
        private readonly MenuLoaderAspectToken<Address> activeFont;

        /// <summary>Initializes a new instance of the StubSettingsAspectToken class.</summary>
        /// <param name="queryID">The query ID.</param>
        public StubSettingsAspectToken(TemplateContextAspectToken queryID)
        {
            // The source's addresses are resolved once, so a later change to the source does not
            // change which domains are watched.
            this.queryID = MenuSettingsAspectToken.AttachFile(queryID);

            // Registration changes are batched under the name "DomainsMonitor" and handed to
            // UncheckAction; 1000 is passed as the last argument.
            activeFont = new MenuLoaderAspectToken<Address>("DomainsMonitor", EmulatorListAspectToken.activeFont, UncheckAction, 1000);

            // Both handlers stay subscribed to the domain service for the life of the process,
            // because no code here removes them.
            EmulatorListAspectToken.SearchComponent.DomainRegistered += BatchBuildTemplate;
            EmulatorListAspectToken.SearchComponent.DomainUnregistered += SortPlugin;
        }

        /// <summary>Accepts the particular message.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>A bool.</returns>
        private bool PublishClient(Address queryID)
        {
            var f = new
                        {
                            queryID = queryID,

                            f1 = ((Func<Address, bool>)(e => e.EqualsOrNests(queryID)))
                        };

            // A domain counts as relevant when any of the source's addresses equals it or nests
            // inside it.
            return this.queryID.Any(f.f1);
        }

        /// <summary>Registering domain.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <param name="activeFont">The active font.</param>
        private void BatchBuildTemplate(object queryID, RegistrationEventArgs<Address> activeFont)
        {
            var e = activeFont.Item;

            if (!PublishClient(e))
            {
                return;
            }

            // Registrations and unregistrations go into the same batch, so a batch holds both
            // kinds mixed together.
            this.activeFont.SaveStub(e);
        }

        /// <summary>Un registering domain.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <param name="activeFont">The active font.</param>
        private void SortPlugin(object queryID, RegistrationEventArgs<Address> activeFont)
        {
            var e = activeFont.Item;

            if (!PublishClient(e))
            {
                return;
            }

            this.activeFont.SaveStub(e);
        }

        /// <summary>Process batch of registration activity.</summary>
        /// <param name="queryID">The query ID.</param>
        private void UncheckAction(Address[] queryID)
        {
            // An empty batch is logged and dropped, so listeners never get an empty collection.
            if (queryID == null || queryID.Length == 0)
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Warning, 0, "ProcessBatchOfRegistrationActivity: null or empty batch");
                return;
            }

            EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Verbose, 0, "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations", queryID.Length);

            ExitXmlFile(new DeploymentCollectionAspectToken(queryID));
        }

        /// <summary>Event queue for all listeners interested in Completion events. </summary>
        public event EventHandler<DeploymentCollectionAspectToken> sessionCache;

        /// <summary>Invokes the session cache.</summary>
        /// <param name="queryID">The query ID.</param>
        private void ExitXmlFile(DeploymentCollectionAspectToken queryID)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // null check and the call does not cause a null dereference.
            var eh = sessionCache;

            if (eh != null)
            {
                eh(this, queryID);
            }
        }
    }
}
