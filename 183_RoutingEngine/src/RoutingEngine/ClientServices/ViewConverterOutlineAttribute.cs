/*
 * Keeps query settings for each client session and relays routing-engine query events to the
 * registered query-service callbacks. Clients call the Set methods with a session id; each call
 * records one value in a per-session settings entry that is created on first use. When the base
 * class hands over a session object through FreeMenu, the cached settings are copied onto it and
 * four of its events are subscribed; ListFunction removes those subscriptions. PublishMenuItem
 * runs the session's current query and announces the results, and each event handler wraps its
 * event data in a small holder whose method is passed to MakeAnnouncement for every callback.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The type parameter is the per-session object; the constraint is what supplies Id, the query
    /// setting properties, the subject collection and query source, and the four events used below.
    /// </summary>
    internal abstract class ViewConverterOutlineAttribute<previousName>: IconQueueOutlineAttribute<previousName, IQueryServiceCallback>, IQueryService
        where previousName : BitmapStreamOutlineAttribute
    {
        /// <summary>
        /// Maps a session id to the settings set for it so far; an entry exists only after a Set
        /// call for that id, and FreeMenu reads it by the session object's Id.
        /// </summary>
        private readonly Dictionary<int,TemplateScopeOutlineAttribute> cancelSet = new Dictionary<int, TemplateScopeOutlineAttribute>();
        protected ViewConverterOutlineAttribute(string lockCache, SeverityTraceSource lastLog)
            : base(lockCache, lastLog)
        {
        }

        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so every session
        /// type gets its own trace source named after that type; the Set methods log through it.
        /// </summary>
        private static readonly SeverityTraceSource lastLog = new SeverityTraceSource("QueryService." + typeof(previousName));

        #region IQueryService Members

        /// <summary>
        /// Sets an addressing scope filter for the next query issued on the server.
        /// </summary>
        /// <param name="addressingScope">The addressing scope to set. Cannot be null.</param>
        public void SetAddressingScope(AddressingScope addressingScope, int sessionId)
        {
            // Any exception is written to the trace source and not rethrown, so the caller gets no
            // sign that the setting failed.
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetAddressingScope");

                // A null scope is reported by the assertion, but the code then goes on to store
                // it.
                PriroraAssert.Assert(addressingScope != null, "addressingScope == null");

                // Create-if-missing keeps the other settings already stored for this session;
                // calling the method again simply overwrites the previous scope.
                if (!cancelSet.ContainsKey(sessionId))
                {
                    cancelSet[sessionId] = new TemplateScopeOutlineAttribute();
                }
                cancelSet[sessionId].AddressingScope = addressingScope;
            }
            catch (Exception ex)
            {
                lastLog.TraceEvent(TraceEventType.Error, 0, string.Format("SetAddressingScope: Encountered exception: {0}", ex));
            }
            finally
            {
                // Runs on success and on failure, so the debug name set at the start never
                // outlives the call.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sets the results grouping mode to be used for the next query issued on the server.
        /// </summary>
        /// <param name="groupingMode">The grouping mode to set.</param>
        /// <param name="sessionId">The session ID for the controller issuing the call.</param>
        public void SetResultsGroupingMode(GroupingMode groupingMode, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetResultsGroupingMode");

                if (!cancelSet.ContainsKey(sessionId))
                {
                    cancelSet[sessionId] = new TemplateScopeOutlineAttribute();
                }
                cancelSet[sessionId].GroupingMode = groupingMode;
            }
            catch (Exception ex)
            {
                lastLog.TraceEvent(TraceEventType.Error, 0, string.Format("SetResultsGroupingMode: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sets tag filters to be used on the next query issued on the server.
        /// </summary>
        /// <param name="tags">
        /// Tag filters can be specified using simple tokens, or prefixed by the '-' symbol.
        /// For example "foo" will include all signals with the "foo" tag, and "-foo" will 
        /// exclude all signals with the "foo" tag. Multiple filters can be specified.
        /// </param>
        /// <param name="sessionId">The session ID for the controller issuing the call.</param>
        public void SetTagFilters(string[] tags, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetTagFilters");

                if (!cancelSet.ContainsKey(sessionId))
                {
                    cancelSet[sessionId] = new TemplateScopeOutlineAttribute();
                }
                // The array is stored by reference and null is accepted; FreeMenu later hands this
                // same array to the session object.
                cancelSet[sessionId].TagFilters = tags;
            }
            catch (Exception ex)
            {
                lastLog.TraceEvent(TraceEventType.Error, 0, string.Format("SetTagFilters: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sets the layers to be used for the next query issued on the server.
        /// </summary>
        /// <param name="layers">The layers to query.</param>
        /// <param name="sessionId">The session ID for the controller issuing the call.</param>
        public void SetRoutingLayers(Layers layers, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetRoutingLayers");

                if (!cancelSet.ContainsKey(sessionId))
                {
                    cancelSet[sessionId] = new TemplateScopeOutlineAttribute();
                }
                // Whatever is stored here replaces the TopLayer default of a new entry.
                cancelSet[sessionId].Layers = layers;
            }
            catch (Exception ex)
            {
                lastLog.TraceEvent(TraceEventType.Error, 0, string.Format("SetRoutingLayers: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Sets the signal types (xml/compiled) to be used for the next query issued on the server.
        /// </summary>
        /// <param name="signals">The signal types to accept.</param>
        /// <param name="sessionId">The session ID for the controller issuing the call.</param>
        public void SetSignals(Signals signals, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("QueryService.SetSignals");

                if (!cancelSet.ContainsKey(sessionId))
                {
                    cancelSet[sessionId] = new TemplateScopeOutlineAttribute();
                }
                cancelSet[sessionId].Signals = signals;
            }
            catch (Exception ex)
            {
                lastLog.TraceEvent(TraceEventType.Error, 0, string.Format("SetSignals: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion

        #region RemotingFramework.ISubscribesServiceCallbacks implementation

        /// <summary>
        /// Broadcasts the message to each registered callback by passing a delegate to
        /// MakeAnnouncement, which supplies the callback.
        /// </summary>
        public override void SendMessage(MsgEventArgs message)
        {
            MakeAnnouncement(delegate(IQueryServiceCallback callback) { callback.ProcessMessage(message); });
        }

        #endregion

        /// <summary>
        /// Copies values rather than linking the cache entry, so a Set call made after this runs
        /// changes only the cache and not this session object, unless FreeMenu runs again for it.
        /// </summary>
        protected override void FreeMenu(previousName lockCache)
        {
            TemplateScopeOutlineAttribute cached;
            // With no cache entry, only Layers is forced to TopLayer; the session object's other
            // settings keep whatever values they already had.
            if (cancelSet.TryGetValue(lockCache.Id, out cached))
            {
                lockCache.AddressingScope = cached.AddressingScope;
                lockCache.GroupingMode = cached.GroupingMode;
                lockCache.TagFilters = cached.TagFilters;
                lockCache.Signals = cached.Signals;
                lockCache.Layers = cached.Layers;
            }
            else
                lockCache.Layers = Layers.TopLayer;

            // These four subscriptions must match the removals in ListFunction, or the session
            // object would keep calling handlers on this service.
            lockCache.addressDisposedAnduserDataMap += SearchPlugin;
            lockCache.childLineAnduserDataMap += SaveNode;
            lockCache.propStoreListAnduserDataMap += OpenXmlFile;
            lockCache.lastQueryAnduserDataMap += AttachOptions;
        }

        /// <summary>
        /// Runs the session's query synchronously and, only when there is a result array, announces
        /// it to every callback together with the subject collection and the session's Id.
        /// </summary>
        protected override void PublishMenuItem(previousName lockCache)
        {
            do
            {
                ServerSiteOutlineAttribute lastLog = new ServerSiteOutlineAttribute();
                lastLog.userDataMap = lockCache;
                lastLog.lockCache = lockCache.DeletePluginAndReplacePage;
                // A null subject collection or query source yields null, and in that case nothing
                // is announced.
                lastLog.lastLog = DisableCondition(lastLog.lockCache, lockCache.RegisterTeltanexAndReplacePage);
                if (lastLog.lastLog != null)
                {
                    MakeAnnouncement(lastLog.AttachWindow);
                }
            } while (false);
        }

        /// <summary>
        /// Produces the results for one query in one of two ways: a direct lookup per subject when
        /// the collection is non-empty and of result style, or a single ShowNetwork call otherwise.
        /// </summary>
        private static SubjectAndQueryResults[] DisableCondition(SubjectCollection lockCache, XmlFileDesignerOutlineAttribute lastLog)
        {
            // Returning null here tells PublishMenuItem to skip the announcement.
            if (lockCache == null || lastLog == null)
                return null;

            // In the special case where the subject collection contains only
            // "Result Style" subjects, just run the results query directly. This is
            // effectively a cache lookup, so it should execute relatively quickly.
            if (lockCache.Count > 0 && lockCache.Style == SubjectStyle.ResultStyle)
            {
                // In this branch every subject adds exactly one entry, so the result array has one
                // element per subject, in enumeration order.
                List<SubjectAndQueryResults> queryResults = new List<SubjectAndQueryResults>();

                foreach (Subject subject in lockCache)
                {
                    // Execute subject query
                    MethodAttributeOutlineAttribute result = lastLog.CopyBuilder(subject);
                    // A missing lookup result becomes an empty result array with id 0; for
                    // example, three subjects with one miss still give three entries, so the
                    // client sees the request finish.
                    if (result != null)
                    {
                        // Query result exists, add to the list
                        queryResults.Add(new SubjectAndQueryResults(subject, result.RegisterTreeNode(), result.Id));
                    }
                    else
                    {
                        // no response from server, but we should still return
                        // something so client knows the request completed
                        queryResults.Add(new SubjectAndQueryResults(subject, new RoutingQueryResult[0], 0));
                    }
                }

                // Sized from Count rather than from the list, so it relies on the enumeration
                // yielding Count subjects.
                SubjectAndQueryResults[] refreshedSubjects = new SubjectAndQueryResults[lockCache.Count];
                queryResults.CopyTo(refreshedSubjects);

                return refreshedSubjects;
            }
            // Normal subject case.
            else
            {
                // ShowNetwork returns a single subject paired with its query result; only the
                // pair's Value decides whether anything is returned.
                var subkey = lastLog.ShowNetwork<KeyValuePair<Subject, MethodAttributeOutlineAttribute>>();
                var result = subkey.Value;
                // A null key is replaced by a new Subject built from the collection's IOStyle, so
                // the returned entry always carries a subject.
                if (result != null)
                {
                    return new SubjectAndQueryResults[]
                {
                    new SubjectAndQueryResults(subkey.Key ?? new Subject(lockCache.IOStyle), result.RegisterTreeNode(), result.Id)
                };
                }

                // With no query result the caller receives null and announces nothing, unlike the
                // result-style branch, which always returns entries.
                return null;
            }
        }


        /// <summary>
        /// Reverses the subscriptions made in FreeMenu before the base class releases the session
        /// object.
        /// </summary>
        protected override void ListFunction(previousName lockCache)
        {
            try
            {
                lockCache.addressDisposedAnduserDataMap -= SearchPlugin;
                lockCache.childLineAnduserDataMap -= SaveNode;
                lockCache.propStoreListAnduserDataMap -= OpenXmlFile;
                lockCache.lastQueryAnduserDataMap -= AttachOptions;
            }
            finally
            {
                // In a finally block, so the base cleanup still runs if removing a handler throws.
                base.ListFunction(lockCache);
            }
        }

        /// <summary>
        /// Forwards refreshed results with the session id carried in the event data to each
        /// callback's HandleRefreshedResults; the do-while block runs exactly once.
        /// </summary>
        private void SearchPlugin(object lockCache, SubjectsAndQueryResultsBySessionEventArgs lastLog)
        {
            do
            {
                ConfigOptionsOutlineAttribute lockCache_1 = new ConfigOptionsOutlineAttribute();
                lockCache_1.lockCache = lastLog;
                MakeAnnouncement(lockCache_1.ReplacePage);
            } while (false);
        }

        /// <summary>
        /// Same pattern as SearchPlugin, but each callback receives the results through
        /// HandleRemovedResults.
        /// </summary>
        private void SaveNode(object lockCache, SubjectsAndQueryResultsBySessionEventArgs lastLog)
        {
            do
            {
                ActionTokenOutlineAttribute lockCache_1 = new ActionTokenOutlineAttribute();
                lockCache_1.lockCache = lastLog;
                MakeAnnouncement(lockCache_1.ReplacePage);
            } while (false);
        }

        /// <summary>
        /// The session id comes from the sender rather than from the event data, so the sender must
        /// be a ProcessEditorOutlineAttribute.
        /// </summary>
        private void OpenXmlFile(object lockCache, SubjectCollectionEventArgs lastLog)
        {
            do
            {
                StubEditorOutlineAttribute lockCache_1 = new StubEditorOutlineAttribute();
                lockCache_1.lockCache = lastLog;
                lockCache_1.lastLog = lockCache as ProcessEditorOutlineAttribute;

                // With any other sender the assertion fails and the method returns without
                // notifying any callback.
                if (lockCache_1.lastLog == null)
                {
                    PriroraAssert.Fail("Cannot determine session.");

                    return;
                }

                MakeAnnouncement(lockCache_1.ShowNetwork);
            } while (false);
        }

        /// <summary>
        /// Reports a change in whether the session is busy; as in OpenXmlFile, the session id is
        /// taken from the sender and a sender of any other type stops the announcement.
        /// </summary>
        private void AttachOptions(object lockCache, BoolValueEventArgs lastLog)
        {
            do
            {
                ConfigDesignerOutlineAttribute lockCache_1 = new ConfigDesignerOutlineAttribute();
                lockCache_1.lockCache = lastLog;
                lockCache_1.lastLog = lockCache as ProcessEditorOutlineAttribute;

                if (lockCache_1.lastLog == null)
                {
                    PriroraAssert.Fail("Cannot determine session.");

                    return;
                }

                MakeAnnouncement(lockCache_1.ShowNetwork);
            } while (false);
        }

        /// <summary>
        /// Holds the settings cached for one session until FreeMenu copies them onto the session
        /// object.
        /// </summary>
        private class TemplateScopeOutlineAttribute
        {
            #region Public Properties

            /// <summary>
            /// Defaults to Any, so a session that set only other values still gets an addressing
            /// scope of Any when copied.
            /// </summary>
            private AddressingScope lockCache = AddressingScope.Any;
            public AddressingScope AddressingScope { get { return lockCache; } set { lockCache = value; } }


            private GroupingMode lastLog;
            public GroupingMode GroupingMode { get { return lastLog; } set { lastLog = value; } }


            /// <summary>
            /// Null unless SetTagFilters was called; GroupingMode and Signals above and below start
            /// at their enum types' default values.
            /// </summary>
            private string[] userDataMap = null;
            public string[] TagFilters { get { return userDataMap; } set { userDataMap = value; } }


            private Layers parentPath = Layers.TopLayer;
            public Layers Layers { get { return parentPath; } set { parentPath = value; } }


            private Signals currentTimer;
            public Signals Signals { get { return currentTimer; } set { currentTimer = value; } }
            #endregion
        }

        /// <summary>
        /// Holds a message and passes it to a callback's ProcessMessage.
        /// </summary>
        private sealed class BitmapHelperOutlineAttribute
        {
            public MsgEventArgs lockCache;
            internal void ReplacePage(IQueryServiceCallback lockCache)
            {
                lockCache.ProcessMessage(this.lockCache);
            }
        }

        /// <summary>
        /// Carries the subject collection, its results and the session object into the announcement
        /// made by PublishMenuItem; userDataMap must be set before AttachWindow runs, because its
        /// Id is read there.
        /// </summary>
        private sealed class ServerSiteOutlineAttribute
        {
            public SubjectCollection lockCache;
            public SubjectAndQueryResults[] lastLog;
            public previousName userDataMap;
            internal void AttachWindow(IQueryServiceCallback lockCache)
            {
                lockCache.HandleQueryResults(this.lockCache, lastLog, this.userDataMap.Id);
            }
        }

        /// <summary>
        /// Event data holder used by SearchPlugin; the session id comes from the event data itself.
        /// </summary>
        private sealed class ConfigOptionsOutlineAttribute
        {
            public SubjectsAndQueryResultsBySessionEventArgs lockCache;
            internal void ReplacePage(IQueryServiceCallback lockCache)
            {
                lockCache.HandleRefreshedResults(this.lockCache.SubjectsAndQueryResults, this.lockCache.SessionId);
            }
        }

        /// <summary>
        /// Event data holder used by SaveNode; it differs from the refreshed-results holder only in
        /// the callback method it calls.
        /// </summary>
        private sealed class ActionTokenOutlineAttribute
        {
            public SubjectsAndQueryResultsBySessionEventArgs lockCache;
            internal void ReplacePage(IQueryServiceCallback lockCache)
            {
                lockCache.HandleRemovedResults(this.lockCache.SubjectsAndQueryResults, this.lockCache.SessionId);
            }
        }

        /// <summary>
        /// Pairs the subject event data with the sender session so ShowNetwork can pass the
        /// session's Id.
        /// </summary>
        private sealed class StubEditorOutlineAttribute
        {
            public SubjectCollectionEventArgs lockCache;
            public ProcessEditorOutlineAttribute lastLog;
            internal void ShowNetwork(IQueryServiceCallback lockCache)
            {
                lockCache.HandleRefreshedSubjects(this.lockCache.Subjects, lastLog.Id);
            }
        }

        /// <summary>
        /// Pairs the busy flag with the sender session so ShowNetwork can report the flag together
        /// with the session's Id.
        /// </summary>
        private sealed class ConfigDesignerOutlineAttribute
        {
            public BoolValueEventArgs lockCache;
            public ProcessEditorOutlineAttribute lastLog;
            internal void ShowNetwork(IQueryServiceCallback lockCache)
            {
                lockCache.HandleIsSessionBusyChanged(this.lockCache.BoolValue, lastLog.Id);
            }
        }

    }
}
