/*
 * Hosts a per-client session that holds one current session object, built from a subject
 * collection and fed to a client callback. StartSession ends any current session, stores the
 * subjects and builds a new one. RestartSession rebuilds from the stored subjects, and StopSession
 * ends the session and clears them. Each new session is subscribed to its refresh and remove
 * events, and its first query runs on a background task that pushes results to the client. The
 * public methods and that task share currentSession and activeSubjects under syncRoot, and each
 * entry point traces exceptions instead of letting them reach the client.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// PerSession gives each client channel its own instance, and Single lets the host dispatch one
    /// call at a time to it; the background query task runs outside that dispatch, which is why
    /// syncRoot exists.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class AutoRouteQueryService
        : ServiceWithCallback<IAutoRouteQueryServiceCallback>,
          IAutoRouteQueryService,
          IKeepAlive,
          ISubscribesServiceCallbacks,
          ISessionContext
    {
        /// <summary>
        /// Static, so all instances write to one trace source; it is handed to the base constructor
        /// and exposed through Trace.
        /// </summary>
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("AutoRouteQueryService");

        /// <summary>
        /// Null between sessions; it is set only in InitNewSession and cleared only in
        /// EndCurrentSession.
        /// </summary>
        private RegistryAttributeOutlineAttribute currentSession;
        /// <summary>
        /// Subjects of the last StartSession, kept across RestartSession; null before any start and
        /// after StopSession.
        /// </summary>
        private SubjectCollection activeSubjects;
        /// <summary>
        /// Taken by StartSession, StopSession and RestartSession and by the query task, so a task
        /// never reads a half-replaced session.
        /// </summary>
        private readonly object syncRoot = new object();


        /// <summary>
        /// MEF export that pairs this service class with its contract interface as an
        /// IDescribesService.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<AutoRouteQueryService, IAutoRouteQueryService> { }

        #region Constructors

        public AutoRouteQueryService()
            : base("AutoRouteQueryService", log)
        { }

        #endregion // Constructors


        #region Public Properties

        // ISessionContext
        public SeverityTraceSource Trace { get { return (log); } }

        #endregion // Public Properties

        #region Private Methods

        /// <summary>
        /// Every call builds a fresh session bound to this service; the old one is never reused.
        /// </summary>
        private RegistryAttributeOutlineAttribute CreateSession()
        { return new RegistryAttributeOutlineAttribute(this); }

        #region IAutoRouteQueryService Implementation

        /// <summary>
        /// Returns the converted domain's name, or null when conversion yields null or throws.
        /// </summary>
        string IAutoRouteQueryService.GetSubjectName(Subject subject)
        {
            try
            {
                // The debug name is cleared in the finally on every path, including the early
                // return.
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.GetSubjectName");
                return (ConvertSubjectToDomain(subject)?.Name);
            }
            catch (Exception ex)
            {
                log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"GetSubjectName: Encountered exception: {ex}"
                );
            }
            finally { ThreadManager.ClearDebugName(); }
            // Reached only after an exception was traced.
            return null;
        }

        #endregion // IAutoRouteQueryService Implementation

        #region ISessionContext Implementation

        // ISessionContext
        public Router RoutingContext { get { return Router.Instance; } }

        // ISessionContext
        public Domain ConvertSubjectToDomain(Subject subject)
        { return ProjectLoaderOutlineAttribute.Instance.ExitToolbox(subject); }

        #endregion // ISessionContext Implementation

        #endregion // Private Methods

        #region Private Properties

        private RegistryAttributeOutlineAttribute CurrentSession { get { return currentSession; } set { currentSession = value; } }

        private SubjectCollection Subjects { get { return activeSubjects; } set { activeSubjects = value; } }

        #endregion // Private Properties

        #region Public Methods

        #region IAutoRouteQueryService Implementation

        /// <summary>
        ///     Start session
        /// </summary>
        /// <param name="subjects"></param>
        /// <returns>
        ///     <c>true</c> if session started successfully; otherwise, <c>false</c>.
        /// </returns>
        public bool StartSession(SubjectCollection subjects)
        {
            try
            {
                // Set before taking the lock, so a thread waiting on syncRoot already carries the
                // name.
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StartSession");
                lock (syncRoot)
                {
                    // Ending first removes the old session's event subscriptions, so it cannot
                    // keep announcing once it has been replaced.
                    EndCurrentSession();
                    // Must precede InitNewSession, which reads Subjects and throws when they are
                    // null; a null argument therefore ends in the catch below with false returned.
                    Subjects = subjects;
                    InitNewSession();
                    // True means the query task was started, not that results have been sent.
                    return (true);
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"StartSession: Encountered exception: {ex}"
                );
            }
            finally { ThreadManager.ClearDebugName(); }
            return false;
        }

        /// <summary>
        ///     Stop session
        /// </summary>
        public void StopSession()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StopSession");
                lock (syncRoot)
                {
                    // Runs even with no stored subjects, so a session left without subjects is
                    // still torn down.
                    EndCurrentSession();
                    if (Subjects == null) //   Active Session?
                    {
                        // Not an error: StopSession called twice, or before any start, lands here.
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "StopSession: Subjects already null.");
                        return;
                    }
                    Subjects = null;
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"StopSession: Encountered exception: {ex}"
                );
            }
            finally { ThreadManager.ClearDebugName(); }
        }

        /// <summary>
        ///     Restart the session without changing collected subjects
        /// </summary>
        /// <returns>
        ///     <c>true</c> if session restarted successfully; otherwise, <c>false</c>.
        /// </returns>
        public bool RestartSession()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.RestartSession");
                lock (syncRoot)
                {
                    // Without stored subjects there is nothing to rebuild, so the current session
                    // is left untouched.
                    if (Subjects == null) //  Invalid state?
                    { return (false); }
                    // Same end-then-init order as StartSession, but the stored Subjects are
                    // reused.
                    EndCurrentSession();
                    InitNewSession();
                    return (true);
                }
            }
            catch (Exception ex)
            {
                log.TraceEvent(
                    TraceEventType.Error,
                    0,
                    $"RestartSession: Encountered exception: {ex}"
                );
            }
            finally { ThreadManager.ClearDebugName(); }
            return false;
        }

        #endregion // IAutoRouteQueryService Implementation

        #endregion // Public Methods

        #region Private Methods


        private void InitNewSession()
        {
            SubjectCollection subjectCollection = Subjects;
            if (subjectCollection == null)
            { throw new InvalidOperationException("New session can not be initialised because no subjects are specified"); }
            // CurrentSession is assigned before setup and subscription happens before
            // DeployMemoryAndReplacePage, so events the session raises during setup already reach
            // the handlers.
            RegistryAttributeOutlineAttribute theSession = CreateSession(); //  Make new session active...
            CurrentSession = theSession;
            SubscribeToSession(theSession);
            // A false result is traced and turned into an exception, which the calling public
            // method catches and reports as false.
            if (!theSession.DeployMemoryAndReplacePage(subjectCollection))  //  Setup session...
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                throw new InvalidOperationException("Session failed to begin");
            }
            // Returns as soon as the task is queued; the results arrive at the client later.
            RunQueryAndAnnounce(theSession); //  Finished successfully so tell the world about the new session...
        }

        private void EndCurrentSession()
        {
            RegistryAttributeOutlineAttribute session = CurrentSession;
            // No session means nothing to end, so repeated calls are harmless.
            if (session == null)
            { return; }
            // Unsubscribing first keeps events raised during teardown from being forwarded to the
            // client.
            UnsubscribeFromSession(session);    //  Unsubscribe from events generated by the current session; that session is going away...
            // Clearing before teardown means a pending query task finds CurrentSession different
            // from its session and announces nothing.
            CurrentSession = null;      //  Close down the session; it is no (or soon won't be) active...
            session.UncheckAssemblyAndReplacePage();
            session.Dispose();
        }

        #endregion // Private Methods

        #region Protected Methods

        /// <summary>
        /// The session is ended only on explicit disposal, and base.Dispose runs in the finally
        /// even if ending it throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    EndCurrentSession();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion Protected Methods

        #region Events

        /// <summary>
        /// Forwards the message to the client through its ProcessMessage callback.
        /// </summary>
        public void SendMessage(MsgEventArgs message)
        { MakeAnnouncement(selection => selection.ProcessMessage(message)); }

        #endregion // Events

        #region Event Handling


        /// <summary>
        ///     Subscribe to session query result change event.
        /// </summary>
        /// <param name="session"></param>
        private void SubscribeToSession(RegistryAttributeOutlineAttribute session)
        {
            // These two handlers must match UnsubscribeFromSession exactly, or an ended session
            // would keep a reference to this service.
            session.addressDisposedAnduserDataMap += OnResultsRefreshed;
            session.childLineAnduserDataMap += OnResultsRemoved;
        }

        /// <summary>
        ///     Run the query of the session in another task and send its results to the client.
        /// </summary>
        /// <param name="session">
        ///     Session whose query is run.
        /// </param>
        private void RunQueryAndAnnounce(RegistryAttributeOutlineAttribute session)
        {
            // Read on the calling thread before the task is queued, so the announcement uses the
            // subjects the session was started with.
            var subjects = session.DeletePluginAndReplacePage;
            // The task takes syncRoot itself and announces nothing once the session is no longer
            // current; an exception in it is traced.
            Task.Run(
                () =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("Run query and make announcement");
                        lock (syncRoot)
                        {
                            // If the session was replaced or ended before the task got the lock,
                            // its results are dropped.
                            if (CurrentSession != session)
                            { return; }
                            var query = session.RegisterTeltanexAndReplacePage;
                            // The query is passed as the ResultsCachesBySubject that
                            // FindAutoRoutes searches.
                            var allResults = FindAutoRoutes(subjects, query);
                            // Null comes back only from the non-Proto path when the cache is
                            // empty, and then nothing is announced.
                            if (allResults != null)
                            { MakeAnnouncement(selection => selection.HandleQueryResults(subjects, allResults)); }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions on the task would otherwise go unobserved, so they are traced
                        // here.
                        log.TraceEvent(
                            TraceEventType.Error,
                            0,
                            $"RunQueryAndAnnounce: Encountered exception: {ex}"
                        );
                    }
                    finally { ThreadManager.ClearDebugName(); }
                }
            );
        }
        /// <summary>
        ///     Find all AutoRoutes for specified subject.
        /// </summary>
        /// <param name="subjectCollection">
        ///     The subject(s) whose AutoRoutes are being searched for.
        /// </param>
        /// <param name="resultsCachesBySubject">
        ///     Cache of subjects and available auto-routes.
        /// </param>
        /// <returns>
        ///     Array of <see cref="SubjectAndAutoRoutes" /> instances representing the intersection of the specified subject collection,
        ///     and the available auto-routes.
        /// </returns>
        private static SubjectAndAutoRoutes[] FindAutoRoutes
        (
            SubjectCollection subjectCollection,
            ResultsCachesBySubject resultsCachesBySubject
        )
        {
            PriroraAssert.Assert(subjectCollection != null, "subjectCollection is null");
            PriroraAssert.Assert(resultsCachesBySubject != null, "resultsCachesBySubject is null");
            // Proto style with at least one subject gives one entry per subject, in collection
            // order.
            if ((subjectCollection.Count > 0) && (subjectCollection.Style == SubjectStyle.Proto))
            {
                // Both branches below fill a slot, so index ends equal to Count and the array has
                // no null gaps.
                var allResults = new SubjectAndAutoRoutes[subjectCollection.Count];
                var index = 0;
                //  
                //  Is the subject a Protocol? If so then there can be no sub-subjects so just lookup the associated 
                //  instance collection and return that (if it has one)...
                //  
                foreach (var subject in subjectCollection)
                {
                    // For subjects A and B where only A has a cache with Id 7, the result is A
                    // with its routes and Id 7, then B with no routes and Id 0.
                    var resultsCache = resultsCachesBySubject.Find(subject);
                    if (resultsCache != null)
                    { allResults[index++] = new SubjectAndAutoRoutes(subject, resultsCache.ToArray(), resultsCache.Id); }
                    else
                    { allResults[index++] = new SubjectAndAutoRoutes(subject, new AutoRoute[0], 0); }
                }
                return (allResults);
            }

            // Any other case uses only the first dictionary entry; on an empty dictionary
            // FirstOrDefault yields a default pair whose Value is null.
            var kvp = resultsCachesBySubject.FirstOrDefault();
            var instanceCollections = kvp.Value;
            if (instanceCollections == null) //  Nothing to do?
                return (null);
            var results = instanceCollections.ToArray(); //  Find all auto-routes...
            var allAutoRouteCollections = new[]
                { new SubjectAndAutoRoutes(kvp.Key ?? new Subject(subjectCollection.IOStyle), results, instanceCollections.Id) };
            return (allAutoRouteCollections); //  Return all auto-routes...
        }


        /// <summary>
        ///     Unsubscribe from session query result change event.
        /// </summary>
        /// <param name="session"></param>
        private void UnsubscribeFromSession(RegistryAttributeOutlineAttribute session)
        {
            // After this, events from that session are no longer forwarded through
            // MakeAnnouncement.
            session.addressDisposedAnduserDataMap -= OnResultsRefreshed;
            session.childLineAnduserDataMap -= OnResultsRemoved;
        }


        /// <summary>
        /// Send query results to client
        /// </summary>
        private void OnResultsRefreshed(object sender, SubjectAndAutoRoutesCollectionEventArgs e) => MakeAnnouncement(selection => selection.HandleRefreshedResults(e.AutoRouteSubjectAndQueryResults));

        /// <summary>
        /// Send results of subject update to client
        /// </summary>
        private void OnResultsRemoved(object sender, SubjectAndAutoRoutesCollectionEventArgs e) => MakeAnnouncement(selection => selection.HandleRemovedResults(e.AutoRouteSubjectAndQueryResults));

        #endregion // Event Handling
    }
}
