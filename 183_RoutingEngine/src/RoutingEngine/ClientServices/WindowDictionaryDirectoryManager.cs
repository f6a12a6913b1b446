/*
 * Keeps query-service settings per session id, pushes them onto a session, and relays that
 * session's events to query-service callbacks. The setters store scope, grouping, tag filters,
 * layers and signals in a dictionary, creating an entry on first use. FormatDockingPane copies the
 * stored values onto the session and subscribes four event handlers, which BuildImage removes
 * again. Each outgoing notice is a small notifier object whose Notify method is handed to
 * MakeAnnouncement, so the callback receives the captured arguments. NavigateXmlFile assembles the
 * session's current results and announces them only when BuildQueryResults returns something.
 */
using PRIRORA.Routing.Remote;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using SolraLor = PRIRORA.SolraLor;

namespace RoutingEngine.ClientServices
{
    internal abstract class WindowDictionaryDirectoryManager<TSession> : EditorInfoDirectoryManager<TSession, IQueryServiceCallback>, IQueryService
        where TSession : ComponentResolverDirectoryManager
    {
        /// <summary>
        /// Layers defaults to Simulation, matching what a session gets when no settings exist; the
        /// other fields start at their type defaults, so TagFilters is null until set.
        /// </summary>
        class SessionSettings
        {
            SolraLor.AddressingScope addressingScope;
            GroupingMode groupingMode;
            string[] tagFilters;
            SolraLor.Layers layers = SolraLor.Layers.Simulation;
            SolraLor.Signals signals;

            public SolraLor.AddressingScope AddressingScope
            {
                get { return addressingScope; }
                set { addressingScope = value; }
            }

            public GroupingMode GroupingMode
            {
                get { return groupingMode; }
                set { groupingMode = value; }
            }

            public string[] TagFilters
            {
                get { return tagFilters; }
                set { tagFilters = value; }
            }

            public SolraLor.Layers Layers
            {
                get { return layers; }
                set { layers = value; }
            }

            public SolraLor.Signals Signals
            {
                get { return signals; }
                set { signals = value; }
            }
        }

        /// <summary>
        /// Keyed by session id; an entry may be created before any session with that id is
        /// formatted, and its values reach a session only when FormatDockingPane runs.
        /// </summary>
        readonly Dictionary<int, SessionSettings> sessionSettings = new Dictionary<int, SessionSettings>();

        protected WindowDictionaryDirectoryManager(string serviceName, SeverityTraceSource traceSource)
            : base(serviceName, traceSource)
        {
        }

        /// <summary>
        /// Each setter creates the entry on first use, so setting one value leaves the others at
        /// the SessionSettings defaults.
        /// </summary>
        public void SetAddressingScope(SolraLor.AddressingScope addressingScope, int sessionId)
        {
            if (!sessionSettings.ContainsKey(sessionId))
                sessionSettings[sessionId] = new SessionSettings();

            sessionSettings[sessionId].AddressingScope = addressingScope;
        }

        public void SetResultsGroupingMode(GroupingMode groupingMode, int sessionId)
        {
            if (!sessionSettings.ContainsKey(sessionId))
                sessionSettings[sessionId] = new SessionSettings();

            sessionSettings[sessionId].GroupingMode = groupingMode;
        }

        public void SetTagFilters(string[] tags, int sessionId)
        {
            if (!sessionSettings.ContainsKey(sessionId))
                sessionSettings[sessionId] = new SessionSettings();

            sessionSettings[sessionId].TagFilters = tags;
        }

        public void SetRoutingLayers(SolraLor.Layers layers, int sessionId)
        {
            if (!sessionSettings.ContainsKey(sessionId))
                sessionSettings[sessionId] = new SessionSettings();

            sessionSettings[sessionId].Layers = layers;
        }

        public void SetSignals(SolraLor.Signals signals, int sessionId)
        {
            if (!sessionSettings.ContainsKey(sessionId))
                sessionSettings[sessionId] = new SessionSettings();

            sessionSettings[sessionId].Signals = signals;
        }

        /// <summary>
        /// The notifier captures the message so MakeAnnouncement can call Notify with just a
        /// callback argument.
        /// </summary>
        public override void SendMessage(MsgEventArgs message)
        {
            var notifier = new MessageNotifier();
            notifier.Message = message;
            MakeAnnouncement(notifier.Notify);
        }

        protected override void FormatDockingPane(TSession session)
        {
            SessionSettings settings;
            // Without stored settings, only Layers is forced to Simulation; the session's other
            // properties are left as they are.
            if (sessionSettings.TryGetValue(session.Id, out settings))
            {
                session.AddressingScope = settings.AddressingScope;
                session.GroupingMode = settings.GroupingMode;
                session.TagFilters = settings.TagFilters;
                session.Signals = settings.Signals;
                session.Layers = settings.Layers;
            }
            else
            {
                session.Layers = SolraLor.Layers.Simulation;
            }

            // These four subscriptions must stay in step with the removals in BuildImage, or the
            // session would keep references to this service's handlers after it is torn down.
            session.sessionPositionAndrootLog += OnResultsRefreshed;
            session.versionEnabledAndrootLog += OnResultsRemoved;
            session.versionListAndrootLog += OnSubjectsRefreshed;
            session.versionTokenAndrootLog += OnBusyChanged;
        }

        protected override void NavigateXmlFile(TSession session)
        {
            var notifier = new QueryResultsNotifier();
            notifier.Session = session;
            // Subjects and the results table are read from the session before building; a null
            // result from BuildQueryResults means nothing is announced.
            notifier.Subjects = notifier.Session.CleanRegistryAndReplaceDomain;
            notifier.Results = BuildQueryResults(notifier.Subjects, notifier.Session.DisconnectConfigAndReplaceDomain);
            if (notifier.Results != null)
            {
                MakeAnnouncement(notifier.Notify);
            }
        }

        static SubjectAndQueryResults[] BuildQueryResults(SubjectCollection subjects, StubTableDirectoryManager resultsTable)
        {
            PriroraAssert.Assert((object) subjects != null);
            PriroraAssert.Assert(resultsTable != null);

            // With subject ids, one entry is produced per subject in collection order; for
            // example, three subjects where the table holds results only for the first and third
            // give three entries, the middle one with no results and Id 0.
            if (subjects.Count > 0 && subjects.Style == SubjectStyle.SubjectId)
            {
                var results = new SubjectAndQueryResults[subjects.Count];
                var index = 0;
                foreach (var subject in subjects)
                {
                    var subjectResults = resultsTable.DisconnectEditor(subject);
                    if (subjectResults != null)
                    {
                        results[index++] = new SubjectAndQueryResults(subject, MemoryQueueDirectoryManager.BatchBuildServer(subjectResults), subjectResults.Id);
                    }
                    else
                    {
                        results[index++] = new SubjectAndQueryResults(subject, new RoutingQueryResult[0], 0);
                    }
                }

                return results;
            }

            // Otherwise only the table's first pair is used: a null value returns null, and a null
            // key is replaced by a new Subject built from the collection's IOStyle.
            var first = MemoryQueueDirectoryManager.ConnectToolbox<KeyValuePair<Subject, PageTokenDirectoryManager>>(resultsTable);
            var firstResults = first.Value;
            if (firstResults == null)
                return null;

            return new[] { new SubjectAndQueryResults(first.Key ?? new Subject(subjects.IOStyle), MemoryQueueDirectoryManager.BatchBuildServer(firstResults), firstResults.Id) };
        }

        protected override void BuildImage(TSession session)
        {
            // The finally block ensures base.BuildImage runs even if removing a handler throws.
            try
            {
                session.sessionPositionAndrootLog -= OnResultsRefreshed;
                session.versionEnabledAndrootLog -= OnResultsRemoved;
                session.versionListAndrootLog -= OnSubjectsRefreshed;
                session.versionTokenAndrootLog -= OnBusyChanged;
            }
            finally
            {
                base.BuildImage(session);
            }
        }

        /// <summary>
        /// Refreshed and removed results carry their session id in the event args, so the sender is
        /// not needed here.
        /// </summary>
        void OnResultsRefreshed(object sender, SubjectsAndQueryResultsEventArgs e)
        {
            var notifier = new RefreshedResultsNotifier();
            notifier.Args = e;
            MakeAnnouncement(notifier.Notify);
        }

        void OnResultsRemoved(object sender, SubjectsAndQueryResultsEventArgs e)
        {
            var notifier = new RemovedResultsNotifier();
            notifier.Args = e;
            MakeAnnouncement(notifier.Notify);
        }

        void OnSubjectsRefreshed(object sender, SubjectCollectionEventArgs e)
        {
            var notifier = new RefreshedSubjectsNotifier();
            notifier.Args = e;
            // The session id comes from the sender; a sender of another type fails the assertion
            // and nothing is announced.
            notifier.Session = sender as ConditionAttributeDirectoryManager;
            if (notifier.Session == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            MakeAnnouncement(notifier.Notify);
        }

        void OnBusyChanged(object sender, BoolValueEventArgs e)
        {
            var notifier = new BusyChangedNotifier();
            notifier.Args = e;
            notifier.Session = sender as ConditionAttributeDirectoryManager;
            if (notifier.Session == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            MakeAnnouncement(notifier.Notify);
        }

        /// <summary>
        /// Each notifier class holds the arguments for one callback method, letting an instance
        /// method with a single callback parameter be passed where MakeAnnouncement expects it.
        /// </summary>
        class MessageNotifier
        {
            public MsgEventArgs Message;

            public void Notify(IQueryServiceCallback callback)
            {
                callback.ProcessMessage(Message);
            }
        }

        /// <summary>
        /// Notify reads Session.Id at call time, from the session captured in NavigateXmlFile.
        /// </summary>
        class QueryResultsNotifier
        {
            public SubjectCollection Subjects;
            public SubjectAndQueryResults[] Results;
            public TSession Session;

            public void Notify(IQueryServiceCallback callback)
            {
                callback.HandleQueryResults(Subjects, Results, Session.Id);
            }
        }

        class RefreshedResultsNotifier
        {
            public SubjectsAndQueryResultsEventArgs Args;

            public void Notify(IQueryServiceCallback callback)
            {
                callback.HandleRefreshedResults(Args.SubjectsAndQueryResults, Args.SessionId);
            }
        }

        class RemovedResultsNotifier
        {
            public SubjectsAndQueryResultsEventArgs Args;

            public void Notify(IQueryServiceCallback callback)
            {
                callback.HandleRemovedResults(Args.SubjectsAndQueryResults, Args.SessionId);
            }
        }

        class RefreshedSubjectsNotifier
        {
            public SubjectCollectionEventArgs Args;
            public ConditionAttributeDirectoryManager Session;

            public void Notify(IQueryServiceCallback callback)
            {
                callback.HandleRefreshedSubjects(Args.Subjects, Session.Id);
            }
        }

        class BusyChangedNotifier
        {
            public BoolValueEventArgs Args;
            public ConditionAttributeDirectoryManager Session;

            public void Notify(IQueryServiceCallback callback)
            {
                callback.HandleIsSessionBusyChanged(Args.BoolValue, Session.Id);
            }
        }
    }
}
