/*
 * Serves query settings and results to clients of a routing session and forwards session events to
 * the client callback. Each Set method stores one setting in a per-session context keyed by
 * session id, and creates the context on first use. When GenerateTreeNode sets up a connection, it
 * copies the stored settings whose key equals the connection's Id onto it and wires four
 * connection events to handlers. ResolveBookmark unwires those events. Each outgoing notice is
 * captured in a small announcement object, and that object's Announce method, which takes an
 * IQueryServiceCallback, is handed to MakeAnnouncement.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    using SubjectAndQueryResults = PRIRORA.Routing.Remote.Querying.SubjectAndQueryResults;

    internal abstract class XmlFileDictionaryEditorSerializer<TRoutedJobConnection> :
        BookmarkEditorSerializer<TRoutedJobConnection, IQueryServiceCallback>, IQueryService
        where TRoutedJobConnection : VectorLayoutEditorSerializer
    {
        #region Data Members

        /// <summary>
        /// Settings per session id. The Set methods only write here, and a connection reads them
        /// once, in GenerateTreeNode, so a later change does not reach a connection that is already
        /// set up.
        /// </summary>
        private readonly Dictionary<int, SessionContext> contextsBySession =
            new Dictionary<int, SessionContext>();

        #endregion Data Members

        #region Constructor

        protected XmlFileDictionaryEditorSerializer(string serviceName, SeverityTraceSource traceSource)
            : base(serviceName, traceSource)
        {
        }

        #endregion Constructor

        #region Implementation of IQueryService

        public void SetAddressingScope(AddressingScope addressingScope, int sessionId)
        {
            // The first setting sent for a session creates its context, so the other settings keep
            // their defaults: a null tag filter array, default enum values and Layers.Emalator.
            if (!this.contextsBySession.ContainsKey(sessionId))
            {
                this.contextsBySession[sessionId] = new SessionContext();
            }

            this.contextsBySession[sessionId].AddressingScope = addressingScope;
        }

        public void SetResultsGroupingMode(GroupingMode groupingMode, int sessionId)
        {
            if (!this.contextsBySession.ContainsKey(sessionId))
            {
                this.contextsBySession[sessionId] = new SessionContext();
            }

            this.contextsBySession[sessionId].GroupingMode = groupingMode;
        }

        public void SetTagFilters(string[] tags, int sessionId)
        {
            if (!this.contextsBySession.ContainsKey(sessionId))
            {
                this.contextsBySession[sessionId] = new SessionContext();
            }

            this.contextsBySession[sessionId].TagFilters = tags;
        }

        public void SetRoutingLayers(Layers layers, int sessionId)
        {
            if (!this.contextsBySession.ContainsKey(sessionId))
            {
                this.contextsBySession[sessionId] = new SessionContext();
            }

            this.contextsBySession[sessionId].Layers = layers;
        }

        public void SetSignals(Signals signals, int sessionId)
        {
            if (!this.contextsBySession.ContainsKey(sessionId))
            {
                this.contextsBySession[sessionId] = new SessionContext();
            }

            this.contextsBySession[sessionId].Signals = signals;
        }

        /// <summary>
        /// The message is captured so the announcement can later pass it to the callback's
        /// ProcessMessage.
        /// </summary>
        public override void SendMessage(MsgEventArgs message)
        {
            var data = new MessageAnnouncement { message = message };
            this.MakeAnnouncement(data.Announce);
        }

        #endregion Implementation of IQueryService

        #region Private Methods

        protected override void GenerateTreeNode(TRoutedJobConnection connection)
        {
            // The connection's Id serves as the session key, so settings must be stored under the
            // same number that the connection carries.
            if (this.contextsBySession.TryGetValue(connection.Id, out var ctx))
            {
                connection.AddressingScope = ctx.AddressingScope;
                connection.GroupingMode = ctx.GroupingMode;
                connection.TagFilters = ctx.TagFilters;
                connection.Signals = ctx.Signals;
                connection.Layers = ctx.Layers;
            }
            else
            {
                // Without stored settings only Layers is set, and it gets the same Layers.Emalator
                // that a fresh SessionContext holds, so both paths start from the same layer
                // default.
                connection.Layers = Layers.Emalator;
            }

            // ResolveBookmark removes these four subscriptions one for one, so adding a handler
            // here needs a matching removal there.
            connection.lockDisposedAndcontainerDisposed += this.OnResultsRefreshed;
            connection.fontDisposedAndcontainerDisposed += this.OnResultsRemoved;
            connection.generatorCountAndcontainerDisposed += this.OnSubjectsRefreshed;
            connection.nodeSetAndcontainerDisposed += this.OnIsBusyChanged;
        }

        protected override void EnableAddin(TRoutedJobConnection connection)
        {
            var data = new QueryResultsAnnouncement { connection = connection };
            // The subjects and the per-subject results both come from the connection;
            // BuildQueryResults asserts that neither is null.
            data.subjects = data.connection.DisconnectPluginAndReplaceBuilder;
            data.results = BuildQueryResults(data.subjects, data.connection.ConnectNetworkAndReplaceBuilder);
            // A null result means the single-pair path found no results, and in that case no
            // announcement is made.
            if (data.results != null)
            {
                this.MakeAnnouncement(data.Announce);
            }
        }

        /// <summary>
        /// Builds one entry per subject when the collection holds subjects and has Collection
        /// style. Otherwise it asks PublishSelection for one pair and returns either a single entry
        /// or null.
        /// </summary>
        private static SubjectAndQueryResults[] BuildQueryResults(
            SubjectCollection subjects,
            EditorScopeEditorSerializer resultsBySubject)
        {
            PriroraAssert.Assert(subjects != null);
            PriroraAssert.Assert(resultsBySubject != null);

            // Example: three subjects in Collection style, where the second gets nothing from
            // LoadMenu, give three entries in order, and the second has an empty result array and
            // id 0. An empty collection, or any other style, takes the single-pair path below.
            if (subjects.Count > 0 && subjects.Style == SubjectStyle.Collection)
            {
                var subjArray = new SubjectAndQueryResults[subjects.Count];
                // The index advances in both branches, so every slot up to subjects.Count is
                // filled as long as the collection yields Count subjects.
                var i = 0;
                foreach (var subject in subjects)
                {
                    var qe = resultsBySubject.LoadMenu(subject);
                    if (qe != null)
                    {
                        subjArray[i++] = new SubjectAndQueryResults(
                            subject,
                            TreeNodeConverterEditorSerializer.GenerateAssembly<RoutingQueryResult>(qe),
                            qe.Id);
                    }
                    else
                    {
                        subjArray[i++] = new SubjectAndQueryResults(subject, new RoutingQueryResult[0], 0);
                    }
                }

                return subjArray;
            }

            var spair =
                TreeNodeConverterEditorSerializer.PublishSelection<KeyValuePair<Subject, MemoryLayoutEditorSerializer>>(
                    resultsBySubject);
            var eng = spair.Value;
            if (eng == null)
            {
                return null;
            }

            return new SubjectAndQueryResults[]
                       {
                           new SubjectAndQueryResults(
                               spair.Key ?? new Subject(subjects.IOStyle),
                               TreeNodeConverterEditorSerializer.GenerateAssembly<RoutingQueryResult>(eng),
                               eng.Id)
                       };
        }

        protected override void ResolveBookmark(TRoutedJobConnection connection)
        {
            // The finally block runs the base release even if removing a handler throws.
            try
            {
                connection.lockDisposedAndcontainerDisposed -= this.OnResultsRefreshed;
                connection.fontDisposedAndcontainerDisposed -= this.OnResultsRemoved;
                connection.generatorCountAndcontainerDisposed -= this.OnSubjectsRefreshed;
                connection.nodeSetAndcontainerDisposed -= this.OnIsBusyChanged;
            }
            finally
            {
                base.ResolveBookmark(connection);
            }
        }

        private void OnResultsRefreshed(object sender, SubjectsAndQueryResultsEventArgs e)
        {
            // Results events carry their session id in the event arguments, so this handler needs
            // no sender check, unlike the subjects and busy handlers.
            var data = new RefreshedResultsAnnouncement { args = e };
            this.MakeAnnouncement(data.Announce);
        }

        private void OnResultsRemoved(object sender, SubjectsAndQueryResultsEventArgs e)
        {
            var data = new RemovedResultsAnnouncement { args = e };
            this.MakeAnnouncement(data.Announce);
        }

        private void OnSubjectsRefreshed(object sender, SubjectCollectionEventArgs e)
        {
            var data = new RefreshedSubjectsAnnouncement { args = e };
            // The subjects event arguments hold no session id, so the sender must be an
            // EmulatorDictionaryEditorSerializer, and its Id is used. Any other sender fails the
            // assert and nothing is announced.
            if ((data.session = sender as EmulatorDictionaryEditorSerializer) == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            this.MakeAnnouncement(data.Announce);
        }

        private void OnIsBusyChanged(object sender, BoolValueEventArgs e)
        {
            var data = new BusyChangedAnnouncement { args = e };
            // The same rule as the subjects handler applies: the busy flag is announced under the
            // sender's Id only when the sender has the expected type.
            if ((data.session = sender as EmulatorDictionaryEditorSerializer) == null)
            {
                PriroraAssert.Fail("Cannot determine session.");
                return;
            }

            this.MakeAnnouncement(data.Announce);
        }
        #endregion Private Methods

        #region Private Classes

        /// <summary>
        /// Holds the settings a client sent for one session until GenerateTreeNode copies them onto
        /// a connection with the matching Id.
        /// </summary>
        private class SessionContext
        {
            #region Data Members

            private AddressingScope addressingScope;

            private GroupingMode groupingMode;

            private string[] tagFilters;

            private Signals signals;
            private Layers layers = Layers.Emalator;

            #endregion Data Members

            #region Public Properties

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

            #endregion Public Properties
        }

        private sealed class MessageAnnouncement
        {
            public MsgEventArgs message;

            internal void Announce(IQueryServiceCallback callback)
            {
                callback.ProcessMessage(this.message);
            }
        }

        private sealed class QueryResultsAnnouncement
        {
            public SubjectCollection subjects;

            public SubjectAndQueryResults[] results;

            public TRoutedJobConnection connection;

            #region Private Methods

            /// <summary>
            /// The connection's Id is sent as the session id, which is the same key used for the
            /// stored settings.
            /// </summary>
            internal void Announce(IQueryServiceCallback callback)
            {
                callback.HandleQueryResults(
                    this.subjects,
                    this.results,
                    this.connection.Id);
            }

            #endregion Private Methods
        }

        private sealed class RefreshedResultsAnnouncement
        {
            public SubjectsAndQueryResultsEventArgs args;

            #region Private Methods

            /// <summary>
            /// Both the results and the session id come straight from the captured event arguments.
            /// </summary>
            internal void Announce(IQueryServiceCallback callback)
            {
                callback.HandleRefreshedResults(
                    this.args.SubjectsAndQueryResults,
                    this.args.SessionId);
            }

            #endregion Private Methods
        }

        private sealed class RemovedResultsAnnouncement
        {
            public SubjectsAndQueryResultsEventArgs args;

            #region Private Methods

            internal void Announce(IQueryServiceCallback callback)
            {
                callback.HandleRemovedResults(
                    this.args.SubjectsAndQueryResults,
                    this.args.SessionId);
            }

            #endregion Private Methods
        }

        private sealed class RefreshedSubjectsAnnouncement
        {
            public SubjectCollectionEventArgs args;

            public EmulatorDictionaryEditorSerializer session;

            #region Private Methods

            internal void Announce(IQueryServiceCallback callback)
            {
                // The session captured from the event's sender supplies the id passed to the
                // callback.
                callback.HandleRefreshedSubjects(this.args.Subjects, this.session.Id);
            }

            #endregion Private Methods
        }

        private sealed class BusyChangedAnnouncement
        {
            public BoolValueEventArgs args;

            public EmulatorDictionaryEditorSerializer session;

            #region Private Methods

            internal void Announce(IQueryServiceCallback callback)
            {
                callback.HandleIsSessionBusyChanged(this.args.BoolValue, this.session.Id);
            }

            #endregion Private Methods
        }

        #endregion Private Classes
    }
}
