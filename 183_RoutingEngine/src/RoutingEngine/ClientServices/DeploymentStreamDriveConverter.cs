/*
 * Keeps per-session query settings and relays session events to client callbacks. Clients call the
 * Set methods with a session id at any time, even before that session has been prepared. The
 * values wait in sessionSettings until DisposeIcon copies them onto the session and subscribes to
 * its four events; UnregisterMemory later removes those subscriptions. AddDisk turns a session's
 * subjects and cached entries into one results notification. Every outgoing notification is
 * wrapped in a small nested class whose Announce method is handed to MakeAnnouncement, so the data
 * travels with the delegate.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Interaction;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RoutingEngine.ClientServices
{
    internal abstract class DeploymentStreamDriveConverter<TSession> : BitmapOptionsDriveConverter<TSession, IQueryServiceCallback>,
        IQueryService, IMultipleSessionService, IKeepAlive, ISubscribesServiceCallbacks
        where TSession : QueueInvokerDriveConverter
    {
        #region Constants, variables, and enums
        /// <summary>
        /// Static in a generic class, so each closed TSession type gets its own trace source, named
        /// from that session type.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("QueryService." + typeof(TSession));
        #endregion Constants, variables, and enums

        #region Constructor

        protected DeploymentStreamDriveConverter(string name, SeverityTraceSource traceSource) : base(name, traceSource)
        {
        }
        #endregion

        #region Fields
        /// <summary>
        /// Keyed by session id. An entry is created by whichever Set method first sees an id, and
        /// it is read only in DisposeIcon. A value set after that point therefore reaches an
        /// already prepared session only if something else copies it.
        /// </summary>
        private readonly Dictionary<int, SessionSettings> sessionSettings =
            new Dictionary<int, SessionSettings>();
        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Each Set method creates a default SessionSettings for an unknown id before writing its
        /// one value, so the other values keep their defaults. Exceptions are traced rather than
        /// rethrown, so a failing call still returns normally to the client. The finally clears the
        /// thread debug name that was set on entry.
        /// </summary>
        public void SetAddressingScope(AddressingScope addressingScope, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetAddressingScope");
                PriroraAssert.Assert(addressingScope != null, "addressingScope == null");
                if (!sessionSettings.ContainsKey(sessionId))
                {
                    // Indexer assignment is used here; it adds the key that ContainsKey just
                    // reported as missing.
                    sessionSettings[sessionId] = new SessionSettings();
                }
                sessionSettings[sessionId].AddressingScope = addressingScope;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("SetAddressingScope: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Same create-then-write pattern as SetAddressingScope; only the grouping mode is changed.
        /// </summary>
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
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("SetResultsGroupingMode: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The array reference is stored as given, not copied, and a null array is stored as null.
        /// </summary>
        public void SetTagFilters(string[] tags, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetTagFilters");
                if (!sessionSettings.ContainsKey(sessionId))
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }
                sessionSettings[sessionId].TagFilters = tags;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("SetTagFilters: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Overrides the Virtual default that SessionSettings starts with.
        /// </summary>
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
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("SetRoutingLayers: Encountered exception: {0}", ex));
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
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("SetSignals: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The message is held in the announcement object, and its Announce method is the delegate
        /// handed on.
        /// </summary>
        public override void SendMessage(MsgEventArgs message)
        {
            var data = new MessageAnnouncement { Message = message };
            MakeAnnouncement(data.Announce);
        }
        #endregion Public Methods

        #region Methods
        /// <summary>
        /// Prepares a session. If a client set anything for this id, all five stored values are
        /// copied onto the session, including defaults for values that were never set.
        /// </summary>
        protected override void DisposeIcon(TSession session)
        {
            SessionSettings settings;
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
                // With no stored settings only Layers is assigned, to Virtual, which is the same
                // default a fresh SessionSettings holds. The session keeps its own values for the
                // rest.
                session.Layers = Layers.Virtual;
            }

            // These four subscriptions turn session events into callbacks. UnregisterMemory
            // removes exactly these four, so the two lists must change together.
            session.addressCacheAndsyncObjectLength += OnResultsRefreshed;
            session.timerListAndsyncObjectLength += OnResultsRemoved;
            session.dataAvailableAndsyncObjectLength += OnSubjectsRefreshed;
            session.addressHeaderAndsyncObjectLength += OnIsSessionBusyChanged;
        }

        protected override void AddDisk(TSession session)
        {
            // Announces the session's current subjects, with results built from the session's
            // cache.
            var data = new QueryResultsAnnouncement { Session = session };
            data.Subjects = data.Session.OrderPackageAndAddCommand;
            data.Results = BuildResults(data.Subjects, data.Session.UpdateMenuAndAddCommand);
            // BuildResults returns null when the subjects or the cache are missing, or when the
            // single-entry branch finds no entry. In those cases nothing is announced.
            if (data.Results != null)
            {
                MakeAnnouncement(data.Announce);
            }
        }

        /// <summary>
        /// Builds one entry per subject for a non-empty subnet collection, or a single entry
        /// otherwise. Example: a subnet collection A, B, C where only A and C have cache entries
        /// gives three entries in enumeration order. B is paired with an empty result array and
        /// cache id 0.
        /// </summary>
        private static SubjectAndQueryResults[] BuildResults(SubjectCollection subjects, PluginStackDriveConverter cache)
        {
            if (subjects == null || cache == null)
            {
                return null;
            }

            // An empty subnet collection fails this test and falls through to the single-entry
            // branch below.
            if (subjects.Count > 0 && subjects.Style == SubjectStyle.Subnet)
            {
                var results = new SubjectAndQueryResults[subjects.Count];
                // Each subject fills exactly one slot, so i ends at the number of subjects
                // enumerated.
                var i = 0;
                foreach (var subject in subjects)
                {
                    var entry = cache.SortVector(subject);
                    if (entry != null)
                    {
                        results[i++] = new SubjectAndQueryResults(subject, entry.DisposeGroup(), entry.Id);
                    }
                    else
                    {
                        results[i++] = new SubjectAndQueryResults(subject, new RoutingQueryResult[0], 0);
                    }
                }

                return results;
            }

            // For any other style, only the one pair CheckComponent returns is reported. A null
            // value in that pair means there is nothing to report.
            var first = QueueDictionaryDriveConverter.CheckComponent(cache);
            var firstEntry = first.Value;
            if (firstEntry == null)
            {
                return null;
            }

            // If the pair has no subject key, a new Subject with the collection's I/O style is
            // used in its place.
            return new[]
            {
                new SubjectAndQueryResults(first.Key ?? new Subject(subjects.IOStyle), firstEntry.DisposeGroup(), firstEntry.Id)
            };
        }

        /// <summary>
        /// Handlers are removed inside a try, so base.UnregisterMemory still runs if a removal
        /// throws.
        /// </summary>
        protected override void UnregisterMemory(TSession session)
        {
            try
            {
                session.addressCacheAndsyncObjectLength -= OnResultsRefreshed;
                session.timerListAndsyncObjectLength -= OnResultsRemoved;
                session.dataAvailableAndsyncObjectLength -= OnSubjectsRefreshed;
                session.addressHeaderAndsyncObjectLength -= OnIsSessionBusyChanged;
            }
            finally
            {
                base.UnregisterMemory(session);
            }
        }

        /// <summary>
        /// Results events carry the session id in their arguments, so the sender is not needed here
        /// or in OnResultsRemoved.
        /// </summary>
        private void OnResultsRefreshed(object sender, SubjectsAndQueryResultsBySessionEventArgs e)
        {
            var data = new RefreshedResultsAnnouncement { Args = e };
            MakeAnnouncement(data.Announce);
        }

        private void OnResultsRemoved(object sender, SubjectsAndQueryResultsBySessionEventArgs e)
        {
            var data = new RemovedResultsAnnouncement { Args = e };
            MakeAnnouncement(data.Announce);
        }

        /// <summary>
        /// Subject refresh arguments carry no session id, so the session is taken from the sender.
        /// If the sender is not a ResourceSetDriveConverter, the assert fails and nothing is
        /// announced.
        /// </summary>
        private void OnSubjectsRefreshed(object sender, SubjectCollectionEventArgs e)
        {
            var data = new RefreshedSubjectsAnnouncement { Args = e, Session = sender as ResourceSetDriveConverter };
            if (data.Session == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            MakeAnnouncement(data.Announce);
        }

        private void OnIsSessionBusyChanged(object sender, BoolValueEventArgs e)
        {
            // As in OnSubjectsRefreshed, the session id comes from the sender because the
            // arguments carry only the bool value.
            var data = new SessionBusyAnnouncement { Args = e, Session = sender as ResourceSetDriveConverter };
            if (data.Session == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            MakeAnnouncement(data.Announce);
        }
        #endregion Methods

        #region Nested Types
        /// <summary>
        /// Values held for one session id between a Set call and DisposeIcon. A value the client
        /// never set keeps its default here: scope Any, layers Virtual, null tag filters, and the
        /// type defaults for grouping mode and signals.
        /// </summary>
        private class SessionSettings
        {
            private AddressingScope addressingScope = AddressingScope.Any;
            private GroupingMode groupingMode;
            private string[] tagFilters;
            private Layers layers = Layers.Virtual;
            private Signals signals;

            #region Properties
            /// <summary>
            /// Gets or sets the addressing scope.
            /// </summary>
            public AddressingScope AddressingScope
            {
                get { return addressingScope; }
                set { addressingScope = value; }
            }

            /// <summary>
            /// Gets or sets the grouping mode.
            /// </summary>
            public GroupingMode GroupingMode
            {
                get { return groupingMode; }
                set { groupingMode = value; }
            }

            /// <summary>
            /// Gets or sets the tag filters.
            /// </summary>
            public string[] TagFilters
            {
                get { return tagFilters; }
                set { tagFilters = value; }
            }

            /// <summary>
            /// Gets or sets the routing layers.
            /// </summary>
            public Layers Layers
            {
                get { return layers; }
                set { layers = value; }
            }

            /// <summary>
            /// Gets or sets the signals.
            /// </summary>
            public Signals Signals
            {
                get { return signals; }
                set { signals = value; }
            }
            #endregion Properties
        }

        /// <summary>
        /// Each announcement class captures the data for one notification. Its Announce method can
        /// then be passed as a one-argument delegate that forwards that data to a callback.
        /// </summary>
        private class MessageAnnouncement
        {
            public MsgEventArgs Message;

            public void Announce(IQueryServiceCallback callback)
            {
                callback.ProcessMessage(Message);
            }
        }

        private class QueryResultsAnnouncement
        {
            public SubjectCollection Subjects;
            public SubjectAndQueryResults[] Results;
            public TSession Session;

            /// <summary>
            /// The session id is read from Session when Announce runs, not when the announcement is
            /// built.
            /// </summary>
            public void Announce(IQueryServiceCallback callback)
            {
                callback.HandleQueryResults(Subjects, Results, Session.Id);
            }
        }

        private class RefreshedResultsAnnouncement
        {
            public SubjectsAndQueryResultsBySessionEventArgs Args;

            public void Announce(IQueryServiceCallback callback)
            {
                callback.HandleRefreshedResults(Args.SubjectsAndQueryResults, Args.SessionId);
            }
        }

        private class RemovedResultsAnnouncement
        {
            public SubjectsAndQueryResultsBySessionEventArgs Args;

            public void Announce(IQueryServiceCallback callback)
            {
                callback.HandleRemovedResults(Args.SubjectsAndQueryResults, Args.SessionId);
            }
        }

        private class RefreshedSubjectsAnnouncement
        {
            public SubjectCollectionEventArgs Args;
            public ResourceSetDriveConverter Session;

            public void Announce(IQueryServiceCallback callback)
            {
                callback.HandleRefreshedSubjects(Args.Subjects, Session.Id);
            }
        }

        private class SessionBusyAnnouncement
        {
            public BoolValueEventArgs Args;
            public ResourceSetDriveConverter Session;

            public void Announce(IQueryServiceCallback callback)
            {
                callback.HandleIsSessionBusyChanged(Args.BoolValue, Session.Id);
            }
        }
        #endregion Nested Types
    }
}
