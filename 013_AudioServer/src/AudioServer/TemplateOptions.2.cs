using System;
using System.Linq;
using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.AudioServer;

namespace AudioServer
{
	abstract class TemplateOptions<TSession> : ResourceStack
		where TSession : DeploymentStreamPaneSite
	{
		protected TemplateOptions(OutlineInvoker invoker)
			: base(invoker)
		{
		}

		private TSession currentSession;

		protected abstract TSession FindDockingPane(SubjectStyle style);

		protected TSession CurrentSession
		{
			get { return currentSession; }
			private set { currentSession = value; }
		}

		/// <summary>
		/// Subscribing happens before FreeNode, so if the session fails to begin or has no
		/// resources, it stays current and subscribed until ChangeMethod runs.
		/// </summary>
		protected sealed override void DisableNode(SubjectCollection subjects)
		{
			if (subjects == null)
			{
				throw new ArgumentNullException("subjects");
			}

			RebuildStore.TraceEvent(TraceEventType.Start, 0, "InitNewSession");
			try
			{
				// A session type whose FindDockingPane throws, as in BuilderSite, fails here
				// before any handler is attached.
				CurrentSession = FindDockingPane(subjects.Style);
				CurrentSession.nameHandle += OnDomainsAdded;
				CurrentSession.firstVersion += OnDomainsRemoved;

				TSession session = CurrentSession;
				if (!session.FreeNode(subjects))
				{
					RebuildStore.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
					return;
				}

				ActionEventArgsPaneSite resources = CurrentSession.ShowStub;
				if (resources == null)
				{
					RebuildStore.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session began but has no resources");
					return;
				}

				RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "InitNewSession: sending session resources");

				// The router is sent the initial request only after the session has begun and
				// supplied resources; the other failure paths send nothing.
				this.CleanTextFile.SplitToolbar(new RoutingValueEventArgs
				{
					Request = RoutingRequest.Initialise,
					Subjects = new SubjectCollection(subjects, subjects.Style, resources.AttachContext()),
					Domains = resources.CloseConfig
				});

				RebuildStore.TraceEvent(TraceEventType.Verbose, 0, "InitNewSession: session has begun successfully");
			}
			finally
			{
				RebuildStore.TraceEvent(TraceEventType.Stop, 0, "InitNewSession");
			}
		}

		/// <summary>
		/// Handlers are detached before the session is stopped and disposed, so stopping it cannot
		/// send further Connect or Disconnect requests. When no session is current, this only
		/// traces.
		/// </summary>
		protected sealed override void ChangeMethod()
		{
			RebuildStore.TraceEvent(TraceEventType.Start, 0, "EndCurrentSession()");
			if (CurrentSession != null)
			{
				CurrentSession.nameHandle -= OnDomainsAdded;
				CurrentSession.firstVersion -= OnDomainsRemoved;

				{
					TSession session = CurrentSession;
					session.NavigateActivator();
				}

				{
					TSession session = CurrentSession;
					session.Dispose();
				}

				CurrentSession = default(TSession);
			}

			RebuildStore.TraceEvent(TraceEventType.Stop, 0, "EndCurrentSession()");
		}

		/// <summary>
		/// Every domain added by the session is forwarded to the router as a Connect request.
		/// </summary>
		private void OnDomainsAdded(object sender, TeltanexEditorPaneSite args)
		{
			this.CleanTextFile.SplitToolbar(new RoutingValueEventArgs
			{
				Request = RoutingRequest.Connect,
				Domains = args.RebuildNode.ToArray()
			});
		}

		private void OnDomainsRemoved(object sender, TeltanexEditorPaneSite args)
		{
			this.CleanTextFile.SplitToolbar(new RoutingValueEventArgs
			{
				Request = RoutingRequest.Disconnect,
				Domains = args.RebuildNode.ToArray()
			});
		}
	}
}
