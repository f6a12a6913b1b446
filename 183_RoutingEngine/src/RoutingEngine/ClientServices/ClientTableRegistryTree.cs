/*
 * Serves routing query clients over per-session callback channels. The addressing scope, grouping
 * mode and tag filters are stored on the service and copied onto each session object when it is
 * published, along with handlers for its refreshed and removed result events. Those events,
 * forwarded messages and the initial results computed when a session starts all reach the client
 * through DisconnectDeployment, using a lambda on the callback. CleanOptions removes the handlers
 * before the base cleanup runs.
 */
using System.ServiceModel;
using Routing.Remote.Querying;

namespace RoutingEngine.ClientServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using SolraLor;
    using NetworkUtils;
    using NetworkTypes;
    using PRIRORA.RemotingFramework;
    using Routing.Remote;
    using PRIRORA.Severity;


    public abstract class ClientTableRegistryTree<categoryID> : ActionTypeRegistryTree<categoryID, IQueryServiceCallback>, IQueryService
        where categoryID : AssistantHelperRegistryTree
    {
        private AddressingScope previousKeywords;
        private GroupingMode childColor;
        private String[] handlerAvailable;

        protected ClientTableRegistryTree(String urlList, TraceSource cancelInitialized)
            : base(urlList, cancelInitialized)
        {}

        /// <summary>
        /// The setters only store values. PublishForm copies them at publish time, so a later call
        /// does not reach sessions that are already published.
        /// </summary>
        public void SetAddressingScope(AddressingScope addressingScope)
        {
            previousKeywords = addressingScope;
        }

        public void SetResultsGroupingMode(GroupingMode groupingMode)
        {
            childColor = groupingMode;
        }

        public void SetTagFilters(String[] tags)
        {
            handlerAvailable = tags;
        }

        public override void UpdateAssembly(MsgEventArgs urlList)
        {
            DisconnectDeployment(x => x.ProcessMessage(urlList));
        }

        protected override void PublishForm(categoryID urlList)
        {
            urlList.AddressingScope = previousKeywords;
            urlList.GroupingMode = childColor;
            urlList.TagFilters = handlerAvailable;

            // These subscriptions are paired with the removals in CleanOptions; until those run,
            // the session's events hold delegates to this service.
            urlList.dataIDAndcancelInitialized += QuotePage;
            urlList.versionAndcancelInitialized += DisableAspect;
        }

        protected override void CleanAddin(categoryID urlList)
        {
            var urlID = urlList.SortLoaderRegistryTree;
            filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} HandleSessionStarted({1})", this, urlList);
            var cancelInitialized = DisposeContext(urlID, urlList.DeserializeStorageRegistryTree);
            // Null means a non-special collection found no store entry, so nothing is sent.
            if (cancelInitialized != null)
                DisconnectDeployment(x => x.HandleQueryResults(urlID, cancelInitialized));
        }

        /// <summary>
        /// A non-empty collection of Special style gets one entry per subject; a subject that
        /// LoadControl does not find gets an empty result list and cache id 0. Any other collection
        /// uses only the first store entry, labelled with a new Subject built from its IOStyle. It
        /// returns null when the store is empty, because the default pair's Value is null.
        /// </summary>
        private static SubjectAndQueryResults[] DisposeContext(SubjectCollection urlList, QueueSiteRegistryTree cancelInitialized)
        {
            if (urlList.Subjects.Length > 0 && urlList.Style == SubjectStyle.Special)
            {
                return urlList.Select(x =>
                {
                    var cache = cancelInitialized.LoadControl(x);
                    return cache == null
                        ? new SubjectAndQueryResults(x, new RoutingQueryResult[0], 0ul)
                        : new SubjectAndQueryResults(x, cache.ToArray(), cache.SortStreamAndTestStream);
                }).ToArray();
            }

            var selectAggregatedHandle = cancelInitialized.FirstOrDefault().Value;
            return selectAggregatedHandle == null ? null : new[] { new SubjectAndQueryResults(new Subject(urlList.IOStyle), selectAggregatedHandle.ToArray(), selectAggregatedHandle.SortStreamAndTestStream) };
        }

        protected override void CleanOptions(categoryID urlList)
        {
            // Removing the handlers inside try means the base cleanup in finally still runs if a
            // removal throws.
            try
            {
                urlList.dataIDAndcancelInitialized -= QuotePage;
                urlList.versionAndcancelInitialized -= DisableAspect;
            }
            finally
            {
                base.CleanOptions(urlList);
            }
        }

        /// <summary>
        /// Both handlers push the event's TestStream to the client, as refreshed or removed
        /// results; the sender is ignored.
        /// </summary>
        private void QuotePage(object urlList, MethodContextRegistryTree cancelInitialized)
        {
            DisconnectDeployment(x => x.HandleRefreshedResults(cancelInitialized.TestStream));
        }

        private void DisableAspect(object urlList, MethodContextRegistryTree cancelInitialized)
        {
            DisconnectDeployment(x => x.HandleRemovedResults(cancelInitialized.TestStream));
        }
    }


    /// <summary>
    /// PerSession with Single concurrency gives each client session its own instance and runs its
    /// calls one at a time, so the settings fields are per client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    public sealed class ControlQueueRegistryTree : ClientTableRegistryTree<ContextFactoryRegistryTree>, IAutoRouteQueryService
    {

        private static readonly SeverityTraceSource namesLength = new SeverityTraceSource("AutoRouteQueryService", true);
        public ControlQueueRegistryTree()
            : base("AutoRouteQueryService", namesLength)
        { }

        /// <summary>
        /// Creates the session object owned by this service, whatever style is requested.
        /// </summary>
        protected override ContextFactoryRegistryTree FindPlugin(SubjectStyle urlList)
        {
            return new ContextFactoryRegistryTree(this);
        }

        #region IAutoRouteQueryService Members

        string IAutoRouteQueryService.GetSubjectName(Subject urlList)
        {
            var domText = CloseAssistant(urlList);

            // Null when CloseAssistant finds nothing for the subject.
            return domText != null ? domText.Name : null;
        }

        #endregion

        /// <summary>
        /// Exported through MEF under the ControlStreamRegistryTree contract; its behaviour comes
        /// from the generic base.
        /// </summary>
        [Export(typeof(ControlStreamRegistryTree))]
        class NodeTableRegistryTree : StreamCollectionRegistryTree<ControlQueueRegistryTree, IAutoRouteQueryService>
        {
        }

    }

}
