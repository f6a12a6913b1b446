using SubjectsAndQueryResultsEventArgs = global::RoutingEngine.ClientServices.SubjectsAndQueryResultsEventArgs;
namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    using System;
    using System.Linq;
    using System.ServiceModel;

    using SolraLor;

    using NetworkTypes;
    using NetworkTypes.Routing;
    using NetworkTypes.RoutingAssignerArgs;

    using NetworkUtils.Platform;

    using PRIRORA.RemotingFramework;

    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;

    using Severity;

    using Sessions;

    /// <summary>
    ///     Base class for session-based query services.
    /// </summary>
    /// <typeparam name="TQuerySession">
    ///     The query session type.
    /// </typeparam>
    public abstract class QueryService<TQuerySession> :
        Service<TQuerySession, IQueryServiceCallback>,
        IQueryService
        where TQuerySession : QuerySession
    {
        #region Fields

        private AddressingScope addressingScope;

        private GroupingMode groupingMode;

        private string[] tagFilters;

        private Signals signals;

        #endregion

        #region Constructors and Destructors

        protected QueryService(string name, SeverityTraceSource traceSource)
            : base(name, traceSource)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Specifies the <see cref="AddressingScope" /> to be applied to the
        ///     routing query on the next refresh.
        /// </summary>
        /// <param name="addressingScope">
        ///     The <see cref="AddressingScope" />
        /// </param>
        public void SetAddressingScope(AddressingScope addressingScope)
        {
            // Filter setters only store values; they reach a session when ConfigureSession copies
            // them, so they must be set before the session is configured.
            this.addressingScope = addressingScope;
        }

        /// <summary>
        ///     Instructs the query service to return the results in grouped
        ///     *parent-child* form where indicated.
        /// </summary>
        /// <param name="groupingMode">
        ///     Specified whether the query engine should return results in
        ///     parent-child nesting form where indicated.
        /// </param>
        public void SetResultsGroupingMode(GroupingMode groupingMode)
        {
            this.groupingMode = groupingMode;
        }

        public void SetTagFilters(string[] tags)
        {
            this.tagFilters = tags;
        }

        public void SetRoutingLayers(Layers layers)
        {
            // Layers are stored on the base class property rather than a field here, and
            // ConfigureSession does not copy them.
            this.RoutingLayers = layers;
        }

        public void SetSignals(Signals signals)
        {
            this.signals = signals;
        }

        /// <summary>
        ///     Sends informational messages to the client.
        /// </summary>
        /// <param name="message">
        ///     The <see cref="MsgEventArgs" /> containing the message details.
        /// </param>
        public override void SendMessage(MsgEventArgs message)
        {
            this.MakeAnnouncement(e => e.ProcessMessage(message));
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Configures the session fields to support the query service
        /// </summary>
        /// <param name="session">
        ///     The session to configure.
        /// </param>
        protected override void ConfigureSession(TQuerySession session)
        {
            // Copies the current filters into the session, then subscribes to its events;
            // HandleSessionEnding removes exactly these four handlers.
            session.AddressingScope = this.addressingScope;
            session.GroupingMode = this.groupingMode;
            session.TagFilters = this.tagFilters;
            session.Signals = this.signals;
            session.RefreshedResults += this.HandleRefreshedResults;
            session.RemovedResults += this.HandleRemovedResults;
            session.RefreshedSubjects += this.HandleRefreshedSubjects;
            session.RefreshedIsSessionBusy += this.HandleIsSessionBusyChanged;
        }

        /// <summary>
        ///     Publishes the session's initial results.
        /// </summary>
        /// <param name="session">
        ///     The <see cref="QuerySession" /> whose session has started.
        /// </param>
        protected override void HandleSessionStarted(TQuerySession session)
        {
            // Reads subjects and caches once so the announcement and the built results refer to
            // the same snapshot.
            var subjects = session.MappedSubjects;
            var subjectsAndResults = BuildInitialResults(subjects, session.Tree);

            // A null result means there was nothing to publish, so no initial announcement is
            // sent.
            if (subjectsAndResults != null)
            {
                this.MakeAnnouncement(e => e.HandleQueryResults(subjects, subjectsAndResults));
            }
        }

        private static SubjectAndQueryResults[] BuildInitialResults(SubjectCollection subjects, QueryTree resultsCaches)
        {
            // A subject with no cache is still reported, with empty results and cache Id 0.
            Func<Subject, SubjectAndQueryResults> toSubjectAndQueryResults = subject =>
                                                                                 {
                                                                                     var results = resultsCaches.GetResultsCache(subject);
                                                                                     if (results == null)
                                                                                     {
                                                                                         return new SubjectAndQueryResults(subject, new RoutingQueryResult[0], 0);
                                                                                     }

                                                                                     return new SubjectAndQueryResults(subject, results.ToArray(), results.Id);
                                                                                 };

            // Query-style subject lists get one record per subject, even for subjects with no
            // cache.
            if (subjects.Count > 0 && subjects.Style == SubjectStyle.Selection)
            {
                return subjects.Select(toSubjectAndQueryResults).ToArray();
            }

            // Otherwise only the first cache entry is used; an empty map gives a default pair
            // whose null Value ends the build.
            var childResult = resultsCaches.FirstOrDefault();
            var results1 = childResult.Value;
            if (results1 == null)
            {
                return null;
            }

            // A null key is replaced by a fresh subject with the collection's IO style.
            var subject1 = childResult.Key ?? new RoutingSubject(AssignerRegularity.NotSet, 0, RoutingPoint.Invalid, subjects.IOStyle);

            return new[] { new SubjectAndQueryResults(subject1, results1.ToArray(), results1.Id) };
        }

        /// <summary>
        ///     Cleans up session resources after the query session has ended.
        /// </summary>
        /// <param name="session">
        ///     The <see cref="QuerySession" /> who's session is ending.
        /// </param>
        protected override void HandleSessionEnding(TQuerySession session)
        {
            // Unsubscribing first stops session events from reaching callbacks after the session
            // ends; the finally ensures base cleanup runs even if unsubscribing throws.
            try
            {
                session.RefreshedResults -= this.HandleRefreshedResults;
                session.RemovedResults -= this.HandleRemovedResults;
                session.RefreshedSubjects -= this.HandleRefreshedSubjects;
                session.RefreshedIsSessionBusy -= this.HandleIsSessionBusyChanged;
            }
            finally
            {
                base.HandleSessionEnding(session);
            }
        }

        private void HandleRefreshedResults(object sender, SubjectsAndQueryResultsEventArgs e)
        {
            this.MakeAnnouncement(s => s.HandleRefreshedResults(e.SubjectsAndQueryResults));
        }

        private void HandleRemovedResults(object sender, SubjectsAndQueryResultsEventArgs e)
        {
            // The outer e is the event args; e1 is the client callback, so the names must not be
            // swapped.
            this.MakeAnnouncement(e1 => e1.HandleRemovedResults(e.SubjectsAndQueryResults));
        }

        private void HandleRefreshedSubjects(object sender, SubjectCollectionEventArgs e)
        {
            this.MakeAnnouncement(e1 => e1.HandleRefreshedSubjects(e.Subjects));
        }

        private void HandleIsSessionBusyChanged(object sender, NetworkTypes.BoolValueEventArgs e)
        {
            this.MakeAnnouncement(e1 => e1.HandleIsSessionBusyChanged(e.BoolValue));
        }

        #endregion
    }
}
