/*
 * An abstract query service that keeps client-chosen query settings per session id and passes
 * session activity to client callbacks through MakeAnnouncement. The Set methods store addressing
 * scope, grouping mode, tag filters, routing layers and signals in a SessionSettings entry that
 * the first such call for a session creates. ReduceEmulator copies that entry onto a session and
 * subscribes four session events, and CleanDockingPane removes those subscriptions before running
 * the base cleanup. ExtractCommand pairs the session's current subjects with their query results
 * and announces them, and each event handler turns its event into a callback call tagged with a
 * session id. Settings reach a session only if they are stored before ReduceEmulator runs for that
 * session's id.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal abstract class XmlFileInvokerSymbolSite<TSession> : PartitionEventArgsSymbolSite<TSession, IQueryServiceCallback>, IQueryService
        where TSession : DirectorySiteSymbolSite
    {
        /// <summary>
        /// Pending settings keyed by session id. Any Set method creates an entry on first use, and
        /// ReduceEmulator reads it when a session with that id is set up.
        /// </summary>
        private readonly Dictionary<Int32, SessionSettings> sessionSettings
            = new Dictionary<Int32, SessionSettings>();

        protected XmlFileInvokerSymbolSite(String serviceName, SeverityTraceSource serviceTraceSource)
            : base(serviceName, serviceTraceSource)
        {
        }

        /// <summary>
        /// The trace source is static in a generic class, so each closed TSession type gets its own
        /// source, named from that type. In SetAddressingScope, as in the other Set methods, any
        /// exception is traced as an error and not rethrown, so the caller never sees the failure,
        /// and the finally block clears the thread debug name on every path.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("QueryService." + typeof(TSession)); public void SetAddressingScope(AddressingScope addressingScope, Int32 sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetAddressingScope");
                PriroraAssert.Assert(addressingScope != null, "addressingScope == null");
                                
                // Create-if-missing lets separate calls build up one entry. For example,
                // SetSignals and then SetTagFilters for session 7 both change the same
                // SessionSettings, and each leaves the other's value in place.
                if ( !sessionSettings.ContainsKey(sessionId) )
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].AddressingScope = addressingScope;
            }
            catch (Exception caughtAnything)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    String.Format("SetAddressingScope: Encountered exception: {0}",
                        caughtAnything));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The grouping mode is stored as given, with no check of its value.
        /// </summary>
        public void SetResultsGroupingMode(GroupingMode groupingMode, Int32 sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetResultsGroupingMode");
                              
                if ( !sessionSettings.ContainsKey(sessionId) )
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].GroupingMode = groupingMode;
            }
            catch (Exception caughtAnything)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    String.Format("SetResultsGroupingMode: Encountered exception: {0}",
                        caughtAnything));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void SetTagFilters(String[] tags, Int32 sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetTagFilters");                
                
                if ( !sessionSettings.ContainsKey(sessionId) )
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                // The caller's array reference is stored directly, and a null array is accepted
                // because this method does no null check.
                sessionSettings[sessionId].TagFilters = tags;
            }
            catch (Exception caughtAnything)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    String.Format("SetTagFilters: Encountered exception: {0}",
                        caughtAnything));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void SetRoutingLayers(Layers layers, Int32 sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetRoutingLayers");
                                
                if ( !sessionSettings.ContainsKey(sessionId) )
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].Layers = layers;
            }
            catch (Exception caughtAnything)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    String.Format("SetRoutingLayers: Encountered exception: {0}",
                        caughtAnything));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void SetSignals(Signals signals, Int32 sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetSignals");
                                
                if ( !sessionSettings.ContainsKey(sessionId) )
                {
                    sessionSettings[sessionId] = new SessionSettings();
                }

                sessionSettings[sessionId].Signals = signals;
            }
            catch (Exception caughtAnything)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    String.Format("SetSignals: Encountered exception: {0}",
                        caughtAnything));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Each callback's ProcessMessage receives the same message object.
        /// </summary>
        public override void SendMessage(MsgEventArgs message)
        {
            MakeAnnouncement(callback => callback.ProcessMessage(message));
        }

        /// <summary>
        /// With stored settings, all five values are copied, including defaults for any that were
        /// never set. With none, only Layers is set to Both, and the session keeps its own values
        /// for the rest. For example, a session that only had SetSignals called gets those signals,
        /// AddressingScope.Any, Layers.Both, the default GroupingMode and null TagFilters.
        /// </summary>
        protected override void ReduceEmulator(TSession session)
        {
            // Initial ClientSession State:
            SessionSettings settings;
            if ( sessionSettings.TryGetValue(session.Id, out settings) )
            {
                session.AddressingScope = settings.AddressingScope;
                session.GroupingMode = settings.GroupingMode;
                session.TagFilters = settings.TagFilters;
                session.Signals = settings.Signals;
                session.Layers = settings.Layers;
            }
            else
            {
                session.Layers = Layers.Both;
            }

            // CleanDockingPane must remove each of these four subscriptions. Without that, the
            // handlers would keep announcing events for the session after cleanup.
            session.propStoreLengthAndoptionsCache += OnResultsRefreshed;
            session.reasonCollectionAndoptionsCache += OnResultsRemoved;
            session.lineHandleAndoptionsCache += OnSubjectsRefreshed;
            session.keywordsTokenAndoptionsCache += OnSessionBusyChanged;
        }

        /// <summary>
        /// Nothing is announced when GetSubjectQueryResults returns null. That happens when the
        /// subjects or the sort state are missing, or when the non-directional path finds no result
        /// set.
        /// </summary>
        protected override void ExtractCommand(TSession session)
        {
            SubjectCollection subjects = session.SelectSelectionAndSaveStream;
            SubjectAndQueryResults[] subjectQueryResults
                = GetSubjectQueryResults(subjects, session.SortToolboxAndSaveStream);
            
            if ( subjectQueryResults != null )
            {
                MakeAnnouncement(callback => callback.HandleQueryResults(subjects, subjectQueryResults, session.Id));
            }
        }

        /// <summary>
        /// Builds one result entry per subject for a non-empty directional collection. In every
        /// other case it builds a single entry from the query state's one current result set.
        /// </summary>
        private static SubjectAndQueryResults[] GetSubjectQueryResults(SubjectCollection subjects, MethodTreeSymbolSite queryState)
        {
            if ( subjects == null
                || queryState == null )
            {
                return null;
            }

            // Only a non-empty directional collection takes the per-subject path. An empty
            // collection falls through to the single-result path below, whatever its style.
            if ( subjects.Count > 0 && subjects.Style == SubjectStyle.Directional )
            {
                // The array is sized from Count and filled in enumeration order, so it assumes the
                // enumeration yields exactly Count subjects.
                SubjectAndQueryResults[] results = new SubjectAndQueryResults[subjects.Count];
                Int32 resultIndex = 0;

                foreach( Subject subject in subjects )
                {
                    DialogSetSymbolSite queryResults = queryState.DisconnectBitmap(subject);
                    if ( queryResults != null )
                    {
                        results[resultIndex++] = new SubjectAndQueryResults(subject,
                            queryResults.DisposeFunction<RoutingQueryResult>(), queryResults.Id);
                    }
                    else
                    {
                        // A subject with no result set still gets an entry, with an empty array
                        // and id 0. For example, with three subjects where only the second has no
                        // results, the array has three entries and index 1 is empty with id 0.
                        results[resultIndex++] = new SubjectAndQueryResults(subject,
                            new RoutingQueryResult[0], 0);
                    }
                }

                return results;

            }

            //
            // Broadcast or Non-Directional (don't want broadcast query 
            // results to show up under "unknown" item when in 
            // none-directional group mode)

            KeyValuePair<Subject, DialogSetSymbolSite> subjectAndQueryResults
                = queryState.ChangeMemory();
            // A null result set here makes the whole call return null, so ExtractCommand announces
            // nothing.
            DialogSetSymbolSite singleQueryResults = subjectAndQueryResults.Value;
            if ( singleQueryResults == null )
            {
                return null;
            }

            // A null key is replaced by a new Subject built from the collection's IOStyle, so the
            // callback always receives a subject.
            return new SubjectAndQueryResults[] { 
                    new SubjectAndQueryResults(subjectAndQueryResults.Key
                        ?? new Subject(subjects.IOStyle),
                        singleQueryResults.DisposeFunction<RoutingQueryResult>(), singleQueryResults.Id) };
        }

        /// <summary>
        /// The finally block runs the base cleanup even if removing a handler throws.
        /// </summary>
        protected override void CleanDockingPane(TSession session)
        {
            try
            {
                session.propStoreLengthAndoptionsCache -= OnResultsRefreshed;
                session.reasonCollectionAndoptionsCache -= OnResultsRemoved;
                session.lineHandleAndoptionsCache -= OnSubjectsRefreshed;
                session.keywordsTokenAndoptionsCache -= OnSessionBusyChanged;
            }
            finally
            {
                base.CleanDockingPane(session);
            }
        }

        /// <summary>
        /// The session id is taken from the event args, not from the sender.
        /// </summary>
        private void OnResultsRefreshed(
            Object sender, SubjectsAndQueryResultsBySessionEventArgs e)
        {
            MakeAnnouncement(delegate(IQueryServiceCallback callback)
            {
                callback.HandleRefreshedResults(e.SubjectsAndQueryResults,
                    e.SessionId);
            });
        }

        private void OnResultsRemoved(
            Object sender, SubjectsAndQueryResultsBySessionEventArgs e)
        {
            MakeAnnouncement(delegate(IQueryServiceCallback callback)
            {
                callback.HandleRemovedResults(e.SubjectsAndQueryResults,
                    e.SessionId);
            });
        }

        private void OnSubjectsRefreshed(
            Object sender, SubjectCollectionEventArgs e)
        {
            // Subject and busy events carry no session id, so the id comes from the sender. If the
            // sender is not a StoreScopeSymbolSite, the assert fails and no callback is announced.
            StoreScopeSymbolSite session = sender as StoreScopeSymbolSite;
            if ( session == null )
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            MakeAnnouncement(delegate(IQueryServiceCallback callback)
            {
                callback.HandleRefreshedSubjects(e.Subjects,
                    session.Id);
            });
        }

        private void OnSessionBusyChanged(
            Object sender, BoolValueEventArgs e)
        {
            // Same sender-based lookup as OnSubjectsRefreshed. A busy change from an unknown
            // sender is dropped after the assert.
            StoreScopeSymbolSite session = sender as StoreScopeSymbolSite;
            if ( session == null )
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            MakeAnnouncement(delegate(IQueryServiceCallback callback)
            {
                callback.HandleIsSessionBusyChanged(e.BoolValue, 
                    session.Id);
            });
        }

        /// <summary>
        /// Holds the settings for one session until ReduceEmulator applies them. Fields without an
        /// initializer keep their type defaults, so TagFilters starts as null.
        /// </summary>
        private class SessionSettings
        {
            private GroupingMode groupingMode;
            public GroupingMode GroupingMode
            {
                get
                {
                    return groupingMode;
                }
                set
                {
                    groupingMode = value;
                }
            }
	
            private String[] tagFilters;
            public String[] TagFilters
            {
                get
                {
                    return tagFilters;
                }
                set
                {
                    tagFilters = value;
                }
            }

            private Signals signals;
            public Signals Signals
            {
                get
                {
                    return signals;
                }
                set
                {
                    signals = value;
                }
            }

            /// <summary>
            /// This default is what a session receives if any setting other than the addressing
            /// scope was stored for it.
            /// </summary>
            private AddressingScope addressingScope = AddressingScope.Any;
            public AddressingScope AddressingScope
            {
                get
                {
                    return addressingScope;
                }
                set
                {
                    addressingScope = value;
                }
            }

            /// <summary>
            /// Layers.Both matches the value ReduceEmulator gives a session that has no stored
            /// settings, so sessions get the same layers whether or not other settings were stored.
            /// </summary>
            private Layers layers = Layers.Both;
            public Layers Layers
            {
                get
                {
                    return layers;
                }
                set
                {
                    layers = value;
                }
            }
        }
    }
}
