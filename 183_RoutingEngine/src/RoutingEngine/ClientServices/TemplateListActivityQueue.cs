/*
 * Serves query results and per-session options to client sessions. Options from the Set methods
 * are kept in a dictionary keyed by session id and copied onto the session when ResolvePage runs
 * for it. ResolvePage also subscribes to the session's four result and busy-state events. Those
 * handlers, FormatDatabase and SendMessage all fan out to client callbacks through
 * MakeAnnouncement. OrderDrive removes the same four handlers before calling the base OrderDrive,
 * so each ResolvePage needs a matching OrderDrive to detach them.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal abstract class TemplateListActivityQueue<TSession> : MethodTypeActivityQueue<TSession, IQueryServiceCallback>, IQueryService
        where TSession : StubCollectionActivityQueue
    {
        #region Static Fields

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each TSession gets its
        /// own tracer, named after that session type.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("QueryService." + typeof(TSession));

        #endregion Static Fields

        #region Fields

        /// <summary>
        /// An entry is created on the first Set call for a session id and is never removed by this
        /// class. Values set after ResolvePage has run for that session are not copied onto it,
        /// since copying happens only there.
        /// </summary>
        private readonly Dictionary<int, SessionSettings> sessionSettings = new Dictionary<int, SessionSettings>();

        #endregion Fields

        #region Constructors

        protected TemplateListActivityQueue(string name, SeverityTraceSource traceSource)
            : base(name, traceSource)
        {
        }

        #endregion Constructors

        #region Public Methods

        public void SetAddressingScope(AddressingScope addressingScope, int sessionId)
        {
            // Exceptions are traced rather than rethrown, so the caller never gets one. The
            // finally clears the thread debug name on both the normal and the failing path.
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetAddressingScope");
                PriroraAssert.Assert(addressingScope != null, "addressingScope == null");
                // Creating the entry lazily lets the setters be called first and in any order; a
                // new entry starts with AddressingScope.Any and Layers.Ips.
                if (!sessionSettings.ContainsKey(sessionId))
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].AddressingScope = addressingScope;
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("SetAddressingScope: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void SetResultsGroupingMode(GroupingMode groupingMode, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetResultsGroupingMode");
                if (!sessionSettings.ContainsKey(sessionId))
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].GroupingMode = groupingMode;
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("SetResultsGroupingMode: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void SetTagFilters(string[] tags, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetTagFilters");
                if (!sessionSettings.ContainsKey(sessionId))
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                // Stores the array reference itself. Null is accepted, and later changes the
                // caller makes to the array show up in these settings.
                sessionSettings[sessionId].TagFilters = tags;
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("SetTagFilters: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void SetRoutingLayers(Layers layers, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetRoutingLayers");
                if (!sessionSettings.ContainsKey(sessionId))
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].Layers = layers;
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("SetRoutingLayers: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void SetSignals(Signals signals, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetSignals");
                if (!sessionSettings.ContainsKey(sessionId))
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].Signals = signals;
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, string.Format("SetSignals: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Broadcasts the message by handing MakeAnnouncement a lambda that calls ProcessMessage on
        /// a callback.
        /// </summary>
        public override void SendMessage(MsgEventArgs message)
        {
            MakeAnnouncement((callback) => callback.ProcessMessage(message));
        }

        #endregion Public Methods

        #region Methods

        protected override void ResolvePage(TSession session)
        {
            // A session with no stored settings gets only Layers.Ips, and its other options keep
            // whatever values the session already has. With stored settings all five are copied,
            // including defaults that were never set, such as AddressingScope.Any.
            if (sessionSettings.TryGetValue(session.Id, out SessionSettings settings))
            {
                session.AddressingScope = settings.AddressingScope;
                session.GroupingMode = settings.GroupingMode;
                session.TagFilters = settings.TagFilters;
                session.Signals = settings.Signals;
                session.Layers = settings.Layers;
            }
            else
            {
                session.Layers = Layers.Ips;
            }

            // These handlers must be detached in OrderDrive. Otherwise the session's events keep a
            // reference to this service and keep triggering announcements.
            session.nameIDAndfirstUserData += OnQueryResultsUpdated;
            session.sessionTokenAndfirstUserData += OnQueryResultsRemoved;
            session.currentQueryAndfirstUserData += OnQueryRefreshed;
            session.versionPositionAndfirstUserData += OnIsBusyChanged;
        }

        protected override void FormatDatabase(TSession session)
        {
            // A null result, whether from missing inputs or from no service in the non-pair
            // branch, means no callback is announced at all.
            SubjectCollection subjects = session.OpenProjectAndFindStore;
            SubjectAndQueryResults[] results = CollectQueryResults(subjects, session.CopyBookmarkAndFindStore);
            if (results != null)
            {
                MakeAnnouncement((callback) => callback.HandleQueryResults(subjects, results, session.Id));
            }
        }

        private static SubjectAndQueryResults[] CollectQueryResults(SubjectCollection subjects, DeploymentSerializerActivityQueue servicesBySubject)
        {
            // Returns null rather than an empty array so that FormatDatabase skips the
            // announcement.
            if (subjects == null || servicesBySubject == null)
            {
                return null;
            }

            // Pair style with at least one subject yields one entry per subject, in enumeration
            // order. Every other case, including an empty collection, yields at most one entry.
            if (subjects.Count > 0 && subjects.Style == SubjectStyle.Pair)
            {
                SubjectAndQueryResults[] results = new SubjectAndQueryResults[subjects.Count];
                int index = 0;
                foreach (var model in subjects)
                {
                    var queryService = servicesBySubject.ConnectEmulator(model);
                    if (queryService != null)
                    {
                        results[index++] = new SubjectAndQueryResults(model, ToolbarManagerActivityQueue.JoinCommand<RoutingQueryResult>(queryService), queryService.Id);
                    }
                    else
                    {
                        // Subjects with no mapped service still get an entry with no results and
                        // cache id 0, so each enumerated subject fills the next slot instead of
                        // leaving a null gap.
                        results[index++] = new SubjectAndQueryResults(model, new RoutingQueryResult[0], 0);
                    }
                }

                return results;
            }
            else
            {
                // Takes one subject/service pair chosen by BuildAssistant from the map; if its
                // service is null, nothing is reported.
                var result = ToolbarManagerActivityQueue.BuildAssistant<KeyValuePair<Subject, PathServiceActivityQueue>>(servicesBySubject);
                var queryService = result.Value;
                
                if (queryService == null)
                {
                    return null;
                }

                // A null key is replaced by a new Subject built from the collection's IOStyle, so
                // the single reported entry always carries a subject.
                return new SubjectAndQueryResults[] { new SubjectAndQueryResults(result.Key ?? new Subject(subjects.IOStyle), ToolbarManagerActivityQueue.JoinCommand<RoutingQueryResult>(queryService), queryService.Id) };
            }
        }

        protected override void OrderDrive(TSession session)
        {
            try
            {
                // Removal runs inside try so that base.OrderDrive in the finally still runs even
                // if unsubscribing throws.
                session.nameIDAndfirstUserData -= OnQueryResultsUpdated;
                session.sessionTokenAndfirstUserData -= OnQueryResultsRemoved;
                session.currentQueryAndfirstUserData -= OnQueryRefreshed;
                session.versionPositionAndfirstUserData -= OnIsBusyChanged;
            }
            finally
            {
                base.OrderDrive(session);
            }
        }

        private void OnQueryResultsUpdated(object sender, SubjectsAndQueryResultsBySessionEventArgs e)
        {
            // The session id comes from the event args, so unlike the two handlers below, this one
            // does not need the sender to be a session.
            MakeAnnouncement((callback) => callback.HandleRefreshedResults(e.SubjectsAndQueryResults, e.SessionId));
        }

        private void OnQueryResultsRemoved(object sender, SubjectsAndQueryResultsBySessionEventArgs e)
        {
            MakeAnnouncement((callback) => callback.HandleRemovedResults(e.SubjectsAndQueryResults, e.SessionId));
        }

        private void OnQueryRefreshed(object sender, SubjectCollectionEventArgs e)
        {
            // The sender must be a PartitionScopeActivityQueue to supply the session id. Otherwise
            // the assertion fails and the event is not forwarded.
            PartitionScopeActivityQueue session = sender as PartitionScopeActivityQueue;
            
            if (session == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            MakeAnnouncement((callback) => callback.HandleRefreshedSubjects(e.Subjects, session.Id));
        }

        private void OnIsBusyChanged(object sender, BoolValueEventArgs e)
        {
            PartitionScopeActivityQueue session = sender as PartitionScopeActivityQueue;
            if (session == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }
            
            MakeAnnouncement((callback) => callback.HandleIsSessionBusyChanged(e.BoolValue, session.Id));
        }

        #endregion Methods

        /// <summary>
        /// Holds per-session options until ResolvePage copies them. Fields never set keep their
        /// defaults: Any scope, Ips layers, null tags, and the default values of GroupingMode and
        /// Signals.
        /// </summary>
        private class SessionSettings
        {
            #region Fields

            private GroupingMode groupingMode;
            private string[] tagFilters;
            private Signals signals;
            private AddressingScope addressingScope = AddressingScope.Any;
            private Layers layers = Layers.Ips;

            #endregion Fields

            #region Properties

            public AddressingScope AddressingScope
            {
                get
                {
                    return this.addressingScope;
                }

                set
                {
                    this.addressingScope = value;
                }
            }

            public GroupingMode GroupingMode
            {
                get
                {
                    return this.groupingMode;
                }

                set
                {
                    this.groupingMode = value;
                }
            }

            public string[] TagFilters
            {
                get
                {
                    return this.tagFilters;
                }

                set
                {
                    this.tagFilters = value;
                }
            }

            public Layers Layers
            {
                get
                {
                    return this.layers;
                }

                set
                {
                    this.layers = value;
                }
            }

            public Signals Signals
            {
                get
                {
                    return this.signals;
                }

                set
                {
                    this.signals = value;
                }
            }

            #endregion Properties
        }
    }
}
