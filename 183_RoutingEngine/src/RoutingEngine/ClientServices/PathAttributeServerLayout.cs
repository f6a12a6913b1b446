namespace RoutingEngine.ClientServices
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;

    /// <summary>
    /// Base implementation for a server class which defines how to service <see cref="IQueryService"/> requests.
    /// </summary>
    /// <typeparam name="TSession">
    /// The type of <see cref="AddinTokenServerLayout"/> that is created for each client connection.
    /// </typeparam>
    public abstract class PathAttributeServerLayout<TSession> : ConnectionDictionaryServerLayout<TSession>, IQueryService 
        where TSession : AddinTokenServerLayout
    {
        /// <summary>
        /// Captured by each session when it connects; changing it later leaves already connected
        /// sessions with the mode they started with.
        /// </summary>
        private GroupingMode groupingMode;

        /// <summary>
        /// Handed to each new session as the same array reference, not a copy, so editing the array
        /// after a connect is seen by sessions that already got it.
        /// </summary>
        private string[] tagFilters;

        /// <summary>
        /// Has no default; nothing here checks it for null, so it must be set before a session's
        /// initial results or any refresh or removal arrives.
        /// </summary>
        private IHandlesQueryServiceOutput queryOutputHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathAttributeServerLayout{TSession}"/> class.
        /// </summary>
        protected PathAttributeServerLayout()
        {
        }

        /// <inheritdoc />
        public void SetResultsGroupingMode(GroupingMode groupingMode)
        {
            // Takes effect only for sessions connected after this call.
            this.groupingMode = groupingMode;
        }

        /// <inheritdoc />
        public void SetTagFilters(string[] tags)
        {
            // A null array is stored and passed on to sessions unchanged.
            this.tagFilters = tags;
        }

        /// <summary>
        /// Gets or sets the current query-output handler that will be notified of service updates as they occur.
        /// </summary>
        public IHandlesQueryServiceOutput QueryOutputHandler
        {
            get
            {
                return this.queryOutputHandler;
            }

            set
            {
                this.queryOutputHandler = value;
            }
        }

        /// <inheritdoc />
        public sealed override IHandlesServiceDiagnostics DiagnosticsHandler
        {
            get
            {
                // Diagnostics go to the query-output handler, so both are always the same object.
                return this.QueryOutputHandler;
            }

            set
            {
                // The override is sealed, and diagnostics may only be changed by assigning
                // QueryOutputHandler.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Performs initialization operations when a new client connection is made to the server.
        /// </summary>
        /// <param name="session">
        /// The new connection to the server that can be used to interact with the client.
        /// </param>
        protected override void ConnectAddin(TSession session)
        {
            // Grouping and filters are copied before the handlers are attached, so the first
            // results a session raises already use these settings.
            session.GroupingMode = this.groupingMode;
            session.TagFilters = this.tagFilters;
            // Each session is wired to this server's handlers; LoadNode removes exactly these two,
            // so both lists must stay in step.
            session.syncObjectEnabledAndsyncObjectCache += this.OnResultsRefreshed;
            session.lineIDAndsyncObjectCache += this.OnResultsRemoved;
        }

        /// <summary>
        /// Sends the initial subjects and query results of the session to the client.
        /// </summary>
        /// <param name="session">
        /// The new connection to the server that can be used to interact with the client.
        /// </param>
        protected override void FreeMenu(TSession session)
        {
            DeviceEventArgsServerLayout domainTree = session.SubjectDomainMap;
            // A session with no domain map still gets a subject collection, built with null in
            // place of the domain map's value.
            var subjects = new SubjectCollection(domainTree == null ? null : domainTree.UncheckMethod, this.Subjects.IOStyle, this.Subjects.Style, session.UncheckImage());
            colorLength.TraceEvent(TraceEventType.Verbose, 0, "Sending session resources");
            ActivityServiceServerLayout activeResults = session.AttachImage;
            // With no active results the client gets an empty array, never null, so it always sees
            // an initial state.
            RoutingQueryResult[] results = activeResults == null
                                               ? new RoutingQueryResult[0]
                                               : activeResults.ToArray();
            this.QueryOutputHandler.HandleQueryResults(subjects, results);
        }

        /// <summary>
        /// Called when a client is disconnected.
        /// </summary>
        /// <param name="session">
        /// The connection to the server that is being closed.
        /// </param>
        protected override void LoadNode(TSession session)
        {
            // The finally block makes sure the base disconnect still runs if removing a handler
            // throws.
            try
            {
                session.syncObjectEnabledAndsyncObjectCache -= this.OnResultsRefreshed;
                session.lineIDAndsyncObjectCache -= this.OnResultsRemoved;
            }
            finally
            {
                base.LoadNode(session);
            }
        }

        private void OnResultsRefreshed(object sender, ProjectLayoutServerLayout e)
        {
            // The page is copied into an array before it is handed on, so the handler gets a fixed
            // snapshot.
            this.QueryOutputHandler.HandleRefreshedResults(e.LoadPage.ToArray());
        }

        private void OnResultsRemoved(object sender, ProjectLayoutServerLayout e)
        {
            this.QueryOutputHandler.HandleRemovedResults(e.LoadPage.ToArray());
        }
    }
}
