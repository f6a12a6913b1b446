using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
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
using ThreadManager = PRIRORA.UtilsLib.ThreadManager;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Service which processes auto route queries and notifies subscribed clients of their results.
	/// </summary>
    [
	System.ServiceModel.
	ServiceBehavior(
	InstanceContextMode = System.ServiceModel.InstanceContextMode.PerSession, 
	ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
    internal sealed class
	AutoRouteQueryService :
		ServiceWithCallback<IAutoRouteQueryServiceCallback>,
		IAutoRouteQueryService, ISessionContext

	{
		/// <summary>
		/// Exported through MEF as IDescribesService so the host can find this service and its
		/// contract; nothing refers to the nested type directly.
		/// </summary>
		[Export(typeof(IDescribesService))]
		// ReSharper disable once UnusedMember.Local
		private class Descriptor : ServiceDescriptor<AutoRouteQueryService, IAutoRouteQueryService>
		{
		}

		#region instance members

        /// <summary>
        /// Static, so every per-session instance writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutoRouteQueryService");

        /// <summary>
        /// Only read or replaced inside sessionLock or during Dispose; null means no session is
        /// running.
        /// </summary>
        private VectorCollectionSymbolSite currentSession;
        /// <summary>
        /// Kept after a session ends so RestartSession can start again with the same subjects; null
        /// means there is nothing to restart.
        /// </summary>
        private SubjectCollection subjects;
        private readonly object sessionLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoRouteQueryService"/> class.
        /// </summary>
        public AutoRouteQueryService()
            : base("AutoRouteQueryService", trace)
        {
        }

        /// <summary>
        /// Gets the trace source associated with this service.
		/// </summary>
        public SeverityTraceSource Trace => trace;

        /// <summary>
        /// Creates a new session bound to this service.
        /// </summary>
        /// <returns>The newly created session.</returns>
        private VectorCollectionSymbolSite CreateSession()
        {
            var project = 
				new VectorCollectionSymbolSite(this);
			return project;
		}

        #region IAutoRouteQueryService Members

        /// <summary>
        /// Gets the name of the subject.
        /// </summary>
        /// <param name="subject">The subject for which to get the name.</param>
        /// <returns>The name of the subject.</returns>
        string IAutoRouteQueryService.GetSubjectName(Subject subject)
        {
            // Service operations trace an exception and return null instead of letting it reach
            // the client as a fault.
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.GetSubjectName");
                return ConvertSubjectToDomain(subject)?.Name;
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                    $"GetSubjectName: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return null;
        }
        #endregion

        #region SessionContext Members

        /// <summary>
        /// Gets the Router that handles the session.
        /// </summary>
        public Router RoutingContext => Router.Instance;

	    /// <summary>
	    /// Converts a subject to a domain.
	    /// </summary>
	    /// <param name="subject">Subject to convert.</param>
	    /// <returns>The corresponding domain or null of no domain corresponds
	    /// to the specified subject.</returns>
	    public Domain ConvertSubjectToDomain(Subject subject)
        {
            return IconQueueSymbolSite.Instance.HidePane(subject);
        }
        #endregion

        /// <summary>
        /// Gets or sets the current session.
        /// </summary>
        private VectorCollectionSymbolSite CurrentSession
        {
            get => currentSession;
		    set => currentSession = value;
		}

        /// <summary>
        /// Gets or sets the collection of subjects for the current session.
        /// </summary>
        private SubjectCollection Subjects
        {
            get => subjects;
		    set => subjects = value;
		}

	    /// <summary>
	    /// Returns false, without rethrowing, when ending the old session or starting the new one
	    /// throws; the error is only traced.
	    /// </summary>
	    public bool StartSession(SubjectCollection subjects)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StartSession");
                // The old session is ended before the new subjects are stored, so its listeners
                // never announce results for the new subjects.
                lock (sessionLock)
                {
                    EndCurrentSession();
                    Subjects = subjects;
                    // A session that fails to open makes InitNewSession throw, so false is
                    // returned.
                    InitNewSession();
                    return true;
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                    $"StartSession: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Stops any current session.
        /// </summary>
        public void StopSession()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.StopSession");
                lock (sessionLock)
                {
                    // The session is ended even when Subjects is already null, so a stop always
                    // leaves no session running.
                    EndCurrentSession();
                    if (Subjects == null)
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                                         "StopSession: Subjects already null.");
                        return;
                    }

                    Subjects = null;
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                    $"StopSession: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Restarts the current session.
        /// </summary>
        /// <returns>True if the current session is restarted.</returns>
        public bool RestartSession()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AutoRouteQueryService.RestartSession");
                lock (sessionLock)
                {
                    // Can't restart current session if none is running.
                    if (Subjects == null)
                        return false;

                    EndCurrentSession();
                    InitNewSession();
                    return true;
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                    $"RestartSession: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Initializes and starts a new session with the current subjects.
        /// </summary>
        private void InitNewSession()
        {
            // Reads the stored subjects, so StartSession must set Subjects before calling this.
            var subjects = Subjects;
            if (subjects == null)
				throw new InvalidOperationException(
					"New session can not be initialised because no subjects are specified");

			var project = CreateSession();
            // Stored and subscribed before it is opened, so events raised while it opens still
            // reach clients and EndCurrentSession can find and dispose it.
            CurrentSession = project;
            AddSessionListeners(project);
            var success = project.OpenWindowAndSaveStream(subjects);
            // When opening fails the session stays current and is cleaned up by the next End,
            // Start or Dispose, but no query is run.
            if (!success)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
					"InitNewSession failed: session failed to begin");
                throw new InvalidOperationException("Session failed to begin");
            }
            RunQuery(project);
        }

        /// <summary>
        /// Causes the current session to end.
        /// </summary>
        private void EndCurrentSession()
        {
	        // Listeners are detached and the field cleared before the session is shut down, so
	        // events raised during its shutdown or disposal are not announced.
	        var currentSession = CurrentSession;
            if (currentSession == null) return;
            RemoveSessionListeners(currentSession);
            CurrentSession = null;
            // Called before Dispose so the session is shut down while it is still usable.
            currentSession.IncreaseMenuAndSaveStream();
            currentSession.Dispose();
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">If true, releases both managed and unmanaged resources; releases unmanaged resources only if false.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only on explicit disposal; from a finalizer the session object may already be
                // gone.
                if (disposing)
                {
                    EndCurrentSession();
                }
            }
            finally
            {
                // In finally so the base callback state is released even if ending the session
                // throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Rebroadcasts a message to clients in the current session.
        /// </summary>
        /// <param name="message">Message to be rebroadcast.</param>
        public void SendMessage(MsgEventArgs message)
        {
            // Announced to clients as is, with no check on the current session or its subjects.
            MakeAnnouncement(callback => callback.ProcessMessage(message));
        }

        /// <summary>
        /// Adds event listeners for the specified session.
        /// </summary>
        /// <param name="session">Session for which to add event listeners.</param>
        private void AddSessionListeners(VectorCollectionSymbolSite session)
        {
            session.propStoreLengthAndoptionsCache += OnResultsRefreshed;
            session.reasonCollectionAndoptionsCache += OnResultsRemoved;
        }
        #region RunQuery

        /// <summary>
        /// Runs all queries required for the specified session.
        /// </summary>
        /// <param name="session">Session for which queries need to be run.</param>
        private void RunQuery(VectorCollectionSymbolSite session)
        {
            // Read before the task starts, so the announcement pairs the results with this
            // session's subjects even if a new session starts meanwhile.
            var subjects = session.SelectSelectionAndSaveStream;
	        // Runs on a thread pool thread so StartSession and RestartSession do not wait for the
	        // query; it takes sessionLock itself and announces nothing once the session has been
	        // replaced.
	        Task.Run(
				() =>
				{
					try
					{
						ThreadManager.AddAndSetDebugName("Run query and make announcement");
						lock (sessionLock)
						{
							if (CurrentSession != session)
								return;
							var resultsCaches = session.SortToolboxAndSaveStream;
							var results = GetQueryResults(subjects, resultsCaches);
							// Null means no results were found for a single subject, and then no
							// announcement is made.
							if (results != null)
								MakeAnnouncement(cb => cb.HandleQueryResults(subjects, results));
						}
					}
					catch (Exception e)
					{
						trace.TraceEvent(TraceEventType.Error, 0,
											$"RunQuery: Encountered exception: {e}");
					}
					finally
					{
						ThreadManager.ClearDebugName();
					}
		        });

        }

        /// <summary>
        /// Returns an array of SubjectAndAutoRoutes, each of which contains the query results
        /// for the specified subject.
        /// </summary>
        /// <param name="subjectCollection">Subjects for which query results are to be determined.</param>
        /// <param name="resultsCachesBySubject">Cache of AutoRoutableQuery results.</param>
        /// <returns>An array of SubjectAndAutoRoutes that contains the query results for each of the specified subjects.</returns>
        private static SubjectAndAutoRoutes[] GetQueryResults(SubjectCollection subjectCollection, AutoRoutablesQueryResultsBySubject resultsCachesBySubject)
        {
            PriroraAssert.Assert(subjectCollection != null, "subjectCollection is null");
            PriroraAssert.Assert(resultsCachesBySubject != null, "resultsCachesBySubject is null");

            // A testbench collection gets one entry per subject, with an empty entry for subjects
            // that have no cache; any other non-empty collection gets a single entry.
            if (subjectCollection.Count > 0 && subjectCollection.Style == SubjectStyle.Testbench)
            {
                var sars = new SubjectAndAutoRoutes[subjectCollection.Count];

                int i = 0;
                foreach (var s in subjectCollection)
                {
                    var cache = resultsCachesBySubject.GetResults(s);
                    if (cache != null)
                    {
                        // The cache Id goes with the results so GetUpToDateResults can later
                        // reject stale entries.
                        sars[i++] = new SubjectAndAutoRoutes(s, cache.ToArray(), cache.Id);
                    }
                    else
                    {
                        // Id 0 is also the Id of the first cache ever created, so a client may not
                        // be able to tell this empty entry from that cache's results.
                        sars[i++] = new SubjectAndAutoRoutes(s, new AutoRoute[0], 0);
                    }
                }

                return sars;
            }
            
			// On an empty dictionary this gives a default pair with a null Value, which returns
			// null below.
			var pair = resultsCachesBySubject.FirstOrDefault();
			var results = pair.Value;
			if (results == null)
				return null;
			var casts = results.ToArray();
			// A null key is replaced by a new Subject built from the collection's IOStyle, so
			// clients always receive a subject.
			return
				new[] {new SubjectAndAutoRoutes(pair.Key ?? 
				new Subject(subjectCollection.IOStyle), casts, results.Id)};
		}

        #endregion //RunQuery
		/// <summary>
		/// Removes event listeners for the specified session.
		/// </summary>
		/// <param name="session">Session for which to remove event listeners.</param>
		private void RemoveSessionListeners(VectorCollectionSymbolSite session)
        {
            // Must remove the same handlers AddSessionListeners attached, or a disposed session
            // keeps this service alive and keeps announcing to it.
            session.propStoreLengthAndoptionsCache -= OnResultsRefreshed;
            session.reasonCollectionAndoptionsCache -= OnResultsRemoved;
        }

        /// <summary>
        /// Event handler for "refreshed" query results.
        /// </summary>
        /// <param name="sender">Autoroute query.</param>
        /// <param name="e">Auto-route query results.</param>
        private void OnResultsRefreshed(object sender, SubjectAndAutoRoutesCollectionEventArgs e)
        {
            MakeAnnouncement(
                callback => callback.HandleRefreshedResults(e.AutoRouteSubjectAndQueryResults));
        }

        /// <summary>
        /// Event handler for "removed" query results.
        /// </summary>
        /// <param name="sender">Autoroute query.</param>
        /// <param name="e">Auto-route query results.</param>
        private void OnResultsRemoved(object sender, SubjectAndAutoRoutesCollectionEventArgs e)
        {
            MakeAnnouncement(
                callback => callback.HandleRemovedResults(e.AutoRouteSubjectAndQueryResults));
        }

		#endregion //instance members

    }
}
