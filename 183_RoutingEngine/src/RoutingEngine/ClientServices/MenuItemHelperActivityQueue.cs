/*
 * Hosts one client session at a time for a set of subjects and relays its results to the connected
 * client through the callback contract, with one service instance per client session.
 * StartSession, StopSession and RestartSession each take syncRoot and first tear down any existing
 * session. Start and Restart then build a new one from the stored subjects. A new session has its
 * two events wired to handlers that forward refreshed and removed results. A background task then
 * reads the session's subjects and results cache, shapes them with RunQuery and announces the
 * initial results. The public entry points trace exceptions and report failure as false or null
 * instead of letting the exception propagate.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading.Tasks;

    using PRIRORA.SolraLor.Domains;

    using PRIRORA.NetworkTypes;

    using PRIRORA.RemotingFramework;

    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;

    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides an object implementing <see cref="IAutoRouteQueryService"/> as a WCF service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class MenuItemHelperActivityQueue : ServiceWithCallback<IAutoRouteQueryServiceCallback>, IAutoRouteQueryService, IService, PRIRORA.NetworkUtils.Platform.IKeepAlive, ISubscribesServiceCallbacks, ISessionContext
    {
        /// <summary>
        /// We use a single instance of trace source for all sessions of this type
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AutoRouteQueryService");

        /// <summary>
        /// The current session.
        /// </summary>
        private BuilderResolverActivityQueue currentSession;

        /// <summary>
        /// The subjects.
        /// </summary>
        private SubjectCollection subjectCollection;

        /// <summary>
        /// Thread synchronisation object to ensure that calls to callbacks are made atomically.
        /// </summary>
        private readonly Object syncRoot = new Object();

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemHelperActivityQueue"/> class.
        /// </summary>
        public MenuItemHelperActivityQueue()
            : base("AutoRouteQueryService", traceSource)
        {
        }

        /// <summary>
        /// Gets the trace source.
        /// </summary>
        public SeverityTraceSource Trace => traceSource;

        /// <summary>
        /// The new client session.
        /// </summary>
        /// <returns>
        /// The <see cref="BuilderResolverActivityQueue"/>.
        /// </returns>
        private BuilderResolverActivityQueue NewClientSession()
        {
            return new BuilderResolverActivityQueue(this);
        }

        /// <summary>
        /// Yields the Name of the domain mapped from the subject. It yields null when no domain is
        /// found or when anything throws; the exception is only traced. The debug thread name is
        /// cleared in finally on every path.
        /// </summary>
        string IAutoRouteQueryService.GetSubjectName(Subject subject)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.GetSubjectName");
                return this.ConvertSubjectToDomain(subject)?.Name;
            }
            catch (Exception ex)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, $"GetSubjectName: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return null;
        }

        /// <inheritdoc cref="ISessionContext.RoutingContext"/>
        public Router RoutingContext => Router.Instance;

        /// <summary>
        /// Every call goes to the shared DatabaseSettingsActivityQueue instance; nothing is cached
        /// per session here.
        /// </summary>
        public Domain ConvertSubjectToDomain(Subject subject)
        {
            return DatabaseSettingsActivityQueue.Instance.ViewOptions(subject);
        }

        /// <summary>
        /// Gets or sets the current session.
        /// </summary>
        private BuilderResolverActivityQueue CurrentSession
        {
            get { return this.currentSession; }

            set { this.currentSession = value; }
        }

        /// <summary>
        /// Gets or sets the subjects.
        /// </summary>
        private SubjectCollection Subjects
        {
            get { return this.subjectCollection; }

            set { this.subjectCollection = value; }
        }

        /// <summary>
        /// Start a new session.
        /// </summary>
        /// <param name="subjects">
        /// The subjects.
        /// </param>
        /// <returns>
        /// True if the command is successful, false otherwise.
        /// </returns>
        public bool StartSession(SubjectCollection subjects)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StartSession");

                // Holding syncRoot makes clear, subject swap and init one step relative to
                // StopSession and RestartSession, which take the same lock.
                lock (this.syncRoot)
                {
                    // The old session is torn down and its handlers detached before the new
                    // subjects are stored. Two sessions are never wired to this service at the
                    // same time.
                    this.ClearPreviousSession();
                    this.Subjects = subjects;
                    // If this throws, StartSession returns false but Subjects keeps the new
                    // collection, so RestartSession can retry later. CurrentSession may still hold
                    // the session that failed to begin; the next clear disposes it.
                    this.InitNewSession();
                }

                return true;
            }
            catch (Exception ex)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, $"StartSession: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Stop the current session.
        /// </summary>
        public void StopSession()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StopSession");

                lock (this.syncRoot)
                {
                    this.ClearPreviousSession();
                    // Stopping with no subjects is not treated as an error, so StopSession can be
                    // called repeatedly; it only writes a verbose trace.
                    if (this.Subjects is null)
                    {
                        ((TraceSource)this.Trace).TraceEvent(TraceEventType.Verbose, 0, "StopSession: Subjects already null.");
                    }
                    else
                    {
                        this.Subjects = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, $"StopSession: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <inheritdoc cref="IAutoRouteQueryService.RestartSession()"/>
        public bool RestartSession()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.RestartSession");

                lock (this.syncRoot)
                {
                    // A restart needs subjects left by an earlier StartSession. After StopSession
                    // it returns false without touching anything.
                    if (this.Subjects is null)
                    {
                        return false;
                    }

                    // Reuses the stored subjects, so a restart builds a fresh session and reruns
                    // the initial query for the same collection.
                    this.ClearPreviousSession();
                    this.InitNewSession();
                }

                return true;
            }
            catch (Exception ex)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, $"RestartSession: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// The init new session.
        /// </summary>
        private void InitNewSession()
        {
            SubjectCollection subjects = this.Subjects;
            // Callers check Subjects first, but this guard keeps a session from being built
            // without subjects; the exception becomes a false return in the caller.
            if (subjects is null)
            {
                throw new InvalidOperationException("New session can not be initialised because no subjects are specified");
            }

            // The session is stored and its handlers attached before it is begun, so events it
            // raises from then on are relayed. On a failed begin it stays as CurrentSession until
            // the next ClearPreviousSession.
            BuilderResolverActivityQueue session = this.NewClientSession();
            this.CurrentSession = session;
            this.AttachEventHandlers(session);

            bool result = session.FormatDeploymentAndFindStore(subjects);
            if (result == false)
            {
                ((TraceSource)this.Trace).TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                throw new InvalidOperationException("New session failed to begin");
            }

            // The initial query only runs after a successful begin. A failed begin throws above
            // and never reaches the collector.
            this.StartAsyncCollector(session);
        }

        /// <summary>
        /// Clear the previous session.
        /// </summary>
        private void ClearPreviousSession()
        {
            // No-op when no session exists. Handlers are detached and the field cleared before
            // exit and dispose, so nothing is relayed through this service once teardown starts.
            BuilderResolverActivityQueue session = this.CurrentSession;
            if (session is null)
            {
                return;
            }

            this.DetachEventHandlers(session);

            this.CurrentSession = null;

            session.ExitIconAndFindStore();
            session.Dispose();
        }

        /// <inheritdoc cref="ServiceWithCallback{TCallback}.Dispose(bool)"/>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The session is only cleared on explicit disposal. Base disposal runs in finally
                // even if clearing the session throws.
                if (disposing)
                {
                    this.ClearPreviousSession();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Relays a status or error message to the client callback through the same announcement
        /// path as query results.
        /// </summary>
        public void SendMessage(MsgEventArgs message)
        {
            this.MakeAnnouncement(callback => callback.ProcessMessage(message));
        }

        /// <summary>
        /// The attach event handlers.
        /// </summary>
        /// <param name="clientSession">
        /// The client session.
        /// </param>
        private void AttachEventHandlers(BuilderResolverActivityQueue clientSession)
        {
            // The first event carries refreshed results and the second carries removed results.
            // Every subscription here must be matched in DetachEventHandlers.
            clientSession.nameIDAndfirstUserData += this.ClientAsyncEventHandler;
            clientSession.sessionTokenAndfirstUserData += this.ClientDeletedEventHandler;
        }

        /// <summary>
        /// The start async collector.
        /// </summary>
        /// <param name="clientSession">
        /// The client session.
        /// </param>
        private void StartAsyncCollector(BuilderResolverActivityQueue clientSession)
        {
            // The subjects are read on the calling thread while syncRoot is held. The results
            // cache is read later on the pool thread inside the task.
            SubjectCollection sessionSubjects = clientSession.OpenProjectAndFindStore;
            // The task is not awaited, so StartSession and RestartSession return before the
            // initial results are announced. Failures inside the task are only traced.
            Task.Run(
                () =>
                {
                    PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("Run query and make announcement");
                    try
                    {
                    ReferenceDesignerActivityQueue resultsCachesBySubject = clientSession.CopyBookmarkAndFindStore;

                    SubjectAndAutoRoutes[] queryResults = RunQuery(
                        sessionSubjects,
                        resultsCachesBySubject);
                    // A null from RunQuery means there was no cache entry to report, so no initial
                    // announcement is made.
                    if (queryResults != null)
                    {
                        this.MakeAnnouncement(
                            callback =>
                            {
                                callback.HandleQueryResults(sessionSubjects, queryResults);
                            });
                    }

                    }
                    catch (Exception ex)
                    {
                        ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, $"StartAsyncCollector: Encountered exception: {ex}");
                    }
                    finally
                    {
                        // This clear runs even if RunQuery or the callback throws.
                        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
                    }
                });
        }

        /// <summary>
        /// The run query.
        /// </summary>
        /// <param name="subjectCollection">
        /// The subject collection.
        /// </param>
        /// <param name="resultsCachesBySubject">
        /// The results caches by subject.
        /// </param>
        /// <returns>
        /// The subjects with their auto routes.
        /// </returns>
        private static SubjectAndAutoRoutes[] RunQuery(SubjectCollection subjectCollection, ReferenceDesignerActivityQueue resultsCachesBySubject)
        {
            // Both arguments must be non-null; the collector passes values read from the session.
            PriroraAssert.Assert(!(subjectCollection is null), "subjectCollection is null");
            PriroraAssert.Assert(resultsCachesBySubject != null, "resultsCachesBySubject is null");

            // Multi-domain collections give one entry per subject, in collection order. A subject
            // with no cache entry gets an empty route array and Id 0. Example: subjects A, B and C
            // with only B cached give [A, none, 0], [B, routes, B's Id], [C, none, 0].
            if (subjectCollection.Count > 0 && subjectCollection.Style == SubjectStyle.MultiDomain)
            {
                SubjectAndAutoRoutes[] result2 = new SubjectAndAutoRoutes[subjectCollection.Count];
                int num = 0;
                foreach (Subject key in subjectCollection)
                {
                    PartitionHelperActivityQueue distribution = resultsCachesBySubject.JoinCommand(key);
                    if (distribution != null)
                    {
                        result2[num++] = new SubjectAndAutoRoutes(key, distribution.ToArray(), distribution.Id);
                    }
                    else
                    {
                        result2[num++] = new SubjectAndAutoRoutes(key, new AutoRoute[0], 0uL);
                    }
                }

                return result2;
            }

            // Other styles, and empty collections, use only the first cache entry. An empty cache
            // gives a default pair whose Value is null, so the method returns null.
            KeyValuePair<Subject, PartitionHelperActivityQueue> keyValuePair = resultsCachesBySubject.FirstOrDefault();
            PartitionHelperActivityQueue value = keyValuePair.Value;
            if (value == null)
            {
                return null;
            }

            AutoRoute[] autoRoutes = value.ToArray();
            // A null key is replaced with a new Subject built from the collection's IOStyle, so
            // the single entry always carries a subject.
            return new[] { new SubjectAndAutoRoutes(keyValuePair.Key ?? new Subject(subjectCollection.IOStyle), autoRoutes, value.Id) };
        }

        /// <summary>
        /// The detach event handlers.
        /// </summary>
        /// <param name="clientSession">
        /// The client session.
        /// </param>
        private void DetachEventHandlers(BuilderResolverActivityQueue clientSession)
        {
            // Must mirror AttachEventHandlers handler for handler, or a disposed session could
            // keep announcing through this service.
            clientSession.nameIDAndfirstUserData -= this.ClientAsyncEventHandler;
            clientSession.sessionTokenAndfirstUserData -= this.ClientDeletedEventHandler;
        }

        /// <summary>
        /// The client async event handlers.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void ClientAsyncEventHandler(object sender, SubjectAndAutoRoutesCollectionEventArgs e)
        {
            // The session's refreshed results are forwarded unchanged to the client's
            // HandleRefreshedResults.
            this.MakeAnnouncement(
                callback =>
                {
                    callback.HandleRefreshedResults(e.AutoRouteSubjectAndQueryResults);
                });
        }

        /// <summary>
        /// The client deleted event handlers.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void ClientDeletedEventHandler(object sender, SubjectAndAutoRoutesCollectionEventArgs e)
        {
            // The session's removed results are forwarded unchanged to the client's
            // HandleRemovedResults.
            this.MakeAnnouncement(
                callback =>
                {
                    callback.HandleRemovedResults(e.AutoRouteSubjectAndQueryResults);
                });
        }

        /// <summary>
        /// Provides a service descriptor object used to communicate attributes of
        /// <see cref="MenuItemHelperActivityQueue"/> (the service implementation)
        /// through the reflection-based service description system in <see cref="PRIRORA.RemotingFramework"/>.
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(PRIRORA.RemotingFramework.IDescribesService))]
        private class AutoRouteQueryServiceDescriptor
            : PRIRORA.RemotingFramework.ServiceDescriptor<MenuItemHelperActivityQueue, IAutoRouteQueryService>
        {
        }
    }
}
