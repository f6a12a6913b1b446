using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using RemotingFramework = PRIRORA.RemotingFramework;

namespace RoutingEngine.ClientServices {

  /// <summary>
  /// Service running auto-routable route queries for a session of subjects
  /// and reporting the results to its callback.
  /// </summary>
  [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.PerSession,
    ConcurrencyMode=ConcurrencyMode.Single
  )]
  internal sealed class AutoRouteQueryService
      : RemotingFramework.ServiceWithCallback<IAutoRouteQueryServiceCallback>,
        IAutoRouteQueryService, ISessionContext
  {
    #region Construction

    /// <summary>
    /// Creates a new <see cref="AutoRouteQueryService"/>.
    /// </summary>
    public AutoRouteQueryService()
      : base("AutoRouteQueryService", Tracer)
    {
    }
    #endregion // Construction

    #region Methods

    #region Service members

    /// <summary>
    /// See. <see cref="IAutoRouteQueryService.GetSubjectName(Subject)"/>
    /// </summary>
    string IAutoRouteQueryService.GetSubjectName(Subject subject) {
      try {
        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("AutoRouteQueryService.GetSubjectName");
        // A subject that converts to no domain yields a null name, the same result a thrown
        // exception gives.
        Domain domain = ConvertSubjectToDomain(subject);
        return domain?.Name;
      } catch(Exception ex) {
        Trace.TraceEvent(TraceEventType.Error, 0,
          string.Format("GetSubjectName: Encountered exception: {0}", ex));
      } finally {
        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
      }
      return null;
    }

    public Router RoutingContext {
      get { return Router.Instance; }
    }

    public Domain
        ConvertSubjectToDomain(Subject subject) {
      return SubjectConverter.Instance.ConvertToDomain(subject);
    }
    /// <summary>
    /// Retrieves or sets the <see cref="Session"/> enclosing the
    /// current set of queries.
    /// </summary>
    private Session CurrentSession {
      get { return m_session; }
      set { m_session = value; }
    }
    /// <summary>
    /// Retrieves or sets the <see cref="SubjectCollection"/> that contains
    /// all subjects that a <see cref="CurrentSession"/> is established for.
    /// </summary>
    private SubjectCollection Subjects {
      get { return m_subjects; }
      set { m_subjects = value; }
    }
    /// <summary>
    /// See <see cref="IAutoRouteQueryService.StartSession(SubjectCollection)"/>.
    /// </summary>
    public bool StartSession(SubjectCollection subjects) {
      try {
        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StartSession");
        // StartSession, StopSession and RestartSession share this lock, so one caller's end and
        // init of a session cannot interleave with another's.
        lock(m_syncRoot) {
          // The old session is ended before Subjects is replaced, so its events are detached
          // before any result for the new subjects can arrive.
          EndCurrentSession();
          Subjects = subjects;
          // If subjects is null, InitNewSession throws; the exception is logged and false
          // returned, yet Subjects stays null and no session is current.
          InitNewSession();
          return true;
        }
      } catch(Exception ex) {
        Trace.TraceEvent(TraceEventType.Error, 0,
          string.Format("StartSession: Encountered exception: {0}", ex));
      } finally {
        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
      }
      return false;
    }
    /// <summary>
    /// See <see cref="IAutoRouteQueryService.StopSession"/>.
    /// </summary>
    public void StopSession() {
      try {
        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StopSession");
        lock(m_syncRoot) {
          EndCurrentSession();
          // Calling StopSession twice is harmless: the second call finds no session and null
          // Subjects and only logs.
          if(Subjects == null) {
            Trace.TraceEvent(TraceEventType.Verbose, 0,
              "StopSession: Subjects already null.");
            return;
          }
          Subjects = null;
        }
      } catch(Exception ex) {
        Trace.TraceEvent(TraceEventType.Error, 0,
          string.Format("StopSession: Encountered exception: {0}", ex));
      } finally {
        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
      }
    }
    /// <summary>
    /// See <see cref="IAutoRouteQueryService.RestartSession"/>.
    /// </summary>
    public bool RestartSession() {
      try {
        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("AutoRouteQueryService.RestartSession");
        lock(m_syncRoot) {
          // A restart needs subjects from an earlier StartSession; after StopSession, or before
          // any start, it reports false without touching state.
          if(Subjects == null)
            return false;
          EndCurrentSession();
          InitNewSession();
          return true;
        }
      } catch(Exception ex) {
        Trace.TraceEvent(TraceEventType.Error, 0,
          string.Format("RestartSession: Encountered exception: {0}", ex));
      } finally {
        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
      }
      return false;
    }

    /// <summary>
    /// Creates a new query session for this service.
    /// </summary>
    /// <returns>The new <see cref="Session"/>.</returns>
    private Session CreateSession() {
      return new Session(this);
    }
    /// <summary>
    /// Initiates a new query session.
    /// </summary>
    private void InitNewSession() {
      var subjects = Subjects;
      if (subjects == null)
        throw new InvalidOperationException("New session can not be " +
          "initialised because no subjects are specified");
      var session = CreateSession();
      // The session becomes current and its handlers are attached before Begin, so events raised
      // while it begins already reach the client.
      CurrentSession = session;
      RegisterNewSessionEvents(session);
      // When Begin fails, the session stays current with its handlers attached but no query runs;
      // it is ended on the next start, stop, restart or dispose.
      if(!session.Begin(subjects))
      {
        Trace.TraceEvent(TraceEventType.Error, 0,
            "InitNewSession failed: session failed to begin");
        throw new InvalidOperationException("Session failed to begin");
      }
      BeginSessionExecution(session);
    }
    /// <summary>
    /// Ends the current query session, if any.
    /// </summary>
    private void EndCurrentSession() {
      var oldSession = CurrentSession;
      if (oldSession == null)
        return;
      // Handlers are detached first so that events raised while the session ends are not forwarded
      // to the client.
      UnregisterCurrentSessionEvents(oldSession);
      // Cleared before End and Dispose, so if either throws the service no longer points at a
      // half-ended session.
      CurrentSession = null;
      oldSession.End();
      oldSession.Dispose();
    }
    /// <summary>
    /// Overridden to clean up resources.
    /// </summary>
    /// <param name="disposing">Whether to dispose all managed resources.</param>
    protected override void Dispose(bool disposing) {
      try {
        if(disposing) {
          // Only the managed path ends the session; the base disposal runs even if ending it
          // throws.
          EndCurrentSession();
        }
      } finally {
        base.Dispose(disposing);
      }
    }
    /// <summary>
    /// See. <see cref="IAutoRouteQueryService.SendMessage(PRIRORA.NetworkTypes.MsgEventArgs)"/>
    /// </summary>
    public void SendMessage(PRIRORA.NetworkTypes.MsgEventArgs message) {
      // Client messages go out through the same callback announcement path used for query results.
      base.MakeAnnouncement(callback => callback.ProcessMessage(message));
    }
    #endregion // Service members

    #region Event handlers

    /// <summary>
    /// Registers for the result events of the current session.
    /// </summary>
    /// <param name="session">The current session.</param>
    private void RegisterNewSessionEvents(Session session) {
      session.AutoRoutesRefreshed +=
        HandleAutoRoutesRefreshed;
      session.AutoRoutesRemoved +=
        HandleAutoRoutesRemoved;
    }
    /// <summary>
    /// Unregisters from the result events of the current session.
    /// </summary>
    /// <param name="session">The current session.</param>
    private void UnregisterCurrentSessionEvents(Session session) {
      session.AutoRoutesRefreshed -=
        HandleAutoRoutesRefreshed;
      session.AutoRoutesRemoved -=
        HandleAutoRoutesRemoved;
    }
    /// <summary>
    /// Reports refreshed auto-routable routes of the current
    /// <see cref="Session"/>.
    /// </summary>
    /// <param name="session">The <see cref="Session"/> instance.</param>
    /// <param name="args">The event data.</param>
    private void HandleAutoRoutesRefreshed(object session,
      SubjectAndAutoRoutesCollectionEventArgs args)
    {
      // Arguments are forwarded as received; the sender object is not checked against the current
      // session.
      MakeAnnouncement(cb =>
        cb.HandleRefreshedResults(
          args.AutoRouteSubjectAndQueryResults));
    }
    /// <summary>
    /// Reports removed auto-routable routes of the current
    /// <see cref="Session"/>.
    /// </summary>
    /// <param name="session">The <see cref="Session"/> instance.</param>
    /// <param name="args">The event data.</param>
    private void HandleAutoRoutesRemoved(object session,
      SubjectAndAutoRoutesCollectionEventArgs args)
    {
      MakeAnnouncement(cb =>
        cb.HandleRemovedResults(
          args.AutoRouteSubjectAndQueryResults));
    }
    #endregion // Event handlers

    /// <summary>
    /// Initiates execution of the specified query session.
    /// </summary>
    /// <param name="session">The active session to execute</param>
    private void BeginSessionExecution(Session session) {
      // Subjects are read from the session now, not from the service, so a later StartSession
      // cannot change what this run reports.
      var subjects = session.Subjects;
      // The query runs on a thread pool thread and takes m_syncRoot itself, announcing nothing
      // once the session has stopped being current.
      Task.Run(() => RunQueryAndAnnounce(session, subjects));
    }

    /// <summary>
    /// Creates and returns results for the specified
    /// <see cref="SubjectCollection"/> from the specified caches.
    /// </summary>
    /// <param name="subjectCollection">The
    ///   <see cref="SubjectCollection"/> to query for.
    /// </param>
    /// <param name="resultsCachesBySubject">The results caches of the
    ///   session to query.
    /// </param>
    private static
        SubjectAndAutoRoutes[] CaptureState(SubjectCollection subjectCollection,
                                            ResultsCachesBySubject resultsCachesBySubject)
    {
      PriroraAssert.Assert(subjectCollection != null,
                       "subjectCollection is null");
      PriroraAssert.Assert(resultsCachesBySubject != null,
                       "resultsCachesBySubject is null");
      // If the search is based on all subjects of equal style...
      if(subjectCollection.Count > 0 &&
         subjectCollection.Style ==
         SubjectStyle.AllMatchingSubject)
      {
        // Compose the result array...
        var result = new SubjectAndAutoRoutes[subjectCollection.Count];
        // ... and retrieve the routes of each subject
        var index = 0;
        foreach(var subject in subjectCollection) {
          // A subject with no cache is still reported, with no routes and id 0, so the array
          // always has exactly Count entries.
          var autoRoutes = resultsCachesBySubject.GetCache(subject);
          // If the routes exist...
          if(autoRoutes != null)
            // ... compose the subject with the supplementary routes...
            result[index++] = new SubjectAndAutoRoutes(subject,
                  autoRoutes.ToArray(), autoRoutes.Id);
          else
            result[index++] = new SubjectAndAutoRoutes(subject,
                          new AutoRoute[0], 0);
        }
        // ... and return the result list.
        return result;
      }
      // The search is not based on subjects of equal style or the collection is
      // empty - retrieve the first cache...
      var kvp = resultsCachesBySubject.FirstOrDefault();
      var cache = kvp.Value;
      // If the cache is not found...
      if(cache == null)
        return null;
      // ... otherwise, convert it to an array...
      var autoRoutesArray = cache.ToArray();
      // ... and return a subject and query results pair for the subject
      // collection.
      return new SubjectAndAutoRoutes[]
        {
          new SubjectAndAutoRoutes(
              kvp.Key ?? new Subject(subjectCollection.IOStyle), autoRoutesArray,
              cache.Id)
        };
    }
    /// <summary>
    /// Collects the results of the specified session and announces them.
    /// </summary>
    /// <param name="session">The session to collect results from.</param>
    /// <param name="subjects">The subjects of the session.</param>
    private void RunQueryAndAnnounce(Session session, SubjectCollection subjects) {
      try {
        PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("Run query and make announcement");
        lock(m_syncRoot) {
          // A session that is no longer current has been ended, so nothing is captured or
          // announced for it.
          if(CurrentSession != session)
            return;
          var resultsCaches = session.ResultsCaches;
          var subjectAndAutoRoutesCollection =
            CaptureState(subjects, resultsCaches);
          // A null capture means no cache was found, and the client then gets no query-results
          // callback at all.
          if(subjectAndAutoRoutesCollection != null)
            MakeAnnouncement(cb =>
              cb.HandleQueryResults(subjects, subjectAndAutoRoutesCollection));
        }
      } catch(Exception ex) {
        Trace.TraceEvent(TraceEventType.Error, 0,
          string.Format("RunQueryAndAnnounce: Encountered exception: {0}", ex));
      } finally {
        PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
      }
    }

    #endregion // Methods

    #region Service description

    /// <summary>
    /// The service description for this service.
    /// </summary>
    [Export(typeof(RemotingFramework.IDescribesService))]
    private class Descriptor
      : RemotingFramework.ServiceDescriptor<
          AutoRouteQueryService,
          IAutoRouteQueryService>
    {
    } // end of class Descriptor
    #endregion // Service description

    #region Data members

    /// <summary>
    /// Synchronisation root.
    /// </summary>
    private readonly object m_syncRoot = new object();
    /// <summary>
    /// Holds the trace source for this class.
    /// </summary>
    private static readonly SeverityTraceSource Tracer =
      new SeverityTraceSource("AutoRouteQueryService");
    /// <summary>
    /// The current query session.
    /// </summary>
    private Session m_session;
    /// <summary>
    /// The last session query subjects.
    /// </summary>
    private SubjectCollection m_subjects;
    #endregion // Data members

    #region Properties

    /// <summary>
    /// Retrieves the trace source for this class.
    /// </summary>
    public SeverityTraceSource Trace {
      get { return Tracer; }
    }
    #endregion // Properties
  } // end of class AutoRouteQueryService
} // end of namespace RoutingEngine.ClientServices
