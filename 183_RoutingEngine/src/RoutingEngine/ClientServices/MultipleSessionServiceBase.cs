using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// The base of a service that keeps one session per session id of its client (the auto-routing
	/// service). Written from its callers: its first-commit copy stands in Drives.cs, a unit of
	/// another version that stays out of the build.
	/// </summary>
	internal abstract class MultipleSessionServiceBase<TSession, TCallback> : ServiceWithCallback<TCallback>, IMultipleSessionService, IKeepAlive, ISessionContext where TSession : Session where TCallback : class
	{
		// Fields
		public const Layers ServiceLayer = Layers.Application;
		private readonly SeverityTraceSource trace;
		private readonly object syncObject = new object();
		private readonly Dictionary<int, TSession> currentSessions = new Dictionary<int, TSession>();
		private readonly Dictionary<int, SubjectCollection> subjects = new Dictionary<int, SubjectCollection>();

		// Properties
		public SeverityTraceSource Trace
		{
			get
			{
				return this.trace;
			}
		}

		public IRoutingContext RoutingContext
		{
			get
			{
				return PRIRORA.RoutingEngine.Router.Instance;
			}
		}

		public Layers RoutingLayers
		{
			get
			{
				return ServiceLayer;
			}
		}

		// Methods
		protected MultipleSessionServiceBase(string serviceName, SeverityTraceSource traceSource) : base(serviceName, traceSource)
		{
			this.trace = traceSource;
		}

		public abstract void SendMessage(MsgEventArgs message);

		protected abstract TSession CreateSession(SubjectStyle style, int sessionId);

		public Domain ConvertSubjectToDomain(Subject subject)
		{
			return PRIRORA.RoutingEngine.ClientServices.Subjects.RoutingSubjectToDomainConverter.Instance.ConvertSubjectToDomain(subject);
		}

		protected bool TryGetCurrentSession(int sessionId, out TSession session)
		{
			lock(this.syncObject)
			{
				if(!this.currentSessions.TryGetValue(sessionId, out session))
				{
					return false;
				}
			}
			if(session == null)
			{
				this.Trace.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
				this.SendMessage(new ErrorMsgEventArgs("Service has no current session.", MsgAssignerArgs.StatusMessageDuration.Long));
				return false;
			}
			return true;
		}

		public bool StartSession(SubjectCollection subjects, int sessionId)
		{
			this.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("StartSession called with sessionId {0}", sessionId));
			try
			{
				ThreadManager.AddAndSetDebugName("Service.StartSession");
				lock(this.syncObject)
				{
					// A session already running under this id is ended first: starting twice with
					// one id replaces the old session.
					this.EndSession(sessionId);
					this.subjects[sessionId] = subjects;
					this.InitNewSession(sessionId);
					// A session that failed to begin stays registered but has no data, so the
					// result reports that failure.
					return this.currentSessions[sessionId].CanGetData;
				}
			}
			catch(Exception ex)
			{
				this.Trace.TraceEvent(TraceEventType.Error, 0, string.Format("StartSession: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return false;
		}

		private void InitNewSession(int sessionId)
		{
			SubjectCollection subjectCollection;
			if(!this.subjects.TryGetValue(sessionId, out subjectCollection) || subjectCollection == null)
			{
				throw new InvalidOperationException("New session can not be initialised because no subjects are specified");
			}
			TSession session = this.CreateSession(subjectCollection.Style, sessionId);
			// Registered before Begin, so a session that fails to begin is still ended and
			// disposed later.
			this.currentSessions[sessionId] = session;
			if(!session.Begin(subjectCollection))
			{
				this.Trace.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
			}
		}

		private void EndSession(int sessionId)
		{
			TSession session;
			if(this.currentSessions.TryGetValue(sessionId, out session))
			{
				this.currentSessions.Remove(sessionId);
				session.End();
				session.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					lock(this.syncObject)
					{
						foreach(int sessionId in this.currentSessions.Keys.ToArray())
						{
							this.EndSession(sessionId);
						}
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
