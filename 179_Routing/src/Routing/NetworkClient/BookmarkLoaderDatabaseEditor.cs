/*
 * Drives an auto-route trigger switch that is backed by a remote query service and a remote
 * routing service. The constructor queues the connection to both services on a per-instance task
 * queue, and sessions, routing requests, legend refreshes and invalidations are queued there too.
 * Query-service callbacks deliver subjects and addresses, which are stored and then either refresh
 * the legend or mark the function invalid. Pressing the trigger asks the routing service to route
 * the stored addresses.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient
{
	internal sealed class BookmarkLoaderDatabaseEditor : TriggerSwitchAssignerFunction
	{
		const string ShortLegend = "AuRt";

		private readonly PcQueue taskQueue;

		const string AutoRouteLegend = "Auto-route";
		static readonly PRIRORA.Severity.SeverityTraceSource tracer = new PRIRORA.Severity.SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");

		private IAccessesService<IAutoRouteQueryService> queryService;
		private IAccessesService<IAutoRoutingService> routingService;

		/// <summary>
		/// This is set only after both connections are configured, and it stays false if connecting
		/// throws. Until it is set, TriggerInput and DisableAssembly do nothing.
		/// </summary>
		private bool connected;

		private Subject autoRoutingSubject;
		private Address[] autoRoutableAddresses;
		private bool includeRoutingSubjectNameInLegend;

		static readonly string[] DisabledLegends = {
																	"None",
																	"No auto-route"
																};

		private static bool HasSubjects(SubjectCollection subjects)
		{
			return (subjects != null) && (subjects.Count > 0);
		}

		public BookmarkLoaderDatabaseEditor(string id)
			: base(id,
				AssignerRegularity.SingleEvents,
				0,
				0,
				new LedStatus?(LedStatus.Green),
				new LedStatus?(LedStatus.Red))
		{
			IncludeRoutingSubjectNameInLegend = true;
			taskQueue = new PcQueue("AutoRouting(" + Id + ")", tracer);
			// Connecting is the first task placed on this instance's queue.
			taskQueue.EnqueueTask(ConnectToServices);
		}

		private void ConnectToServices()
		{
			try
			{
				queryService = ServiceConnector.
					ConfigureConnectionToRemoteService<IAutoRouteQueryService, IQueryServiceCallback, QueryCallback>
					(new QueryCallback(this));
				routingService = ServiceConnector.
					ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, RoutingCallback>
					(new RoutingCallback(this));
				connected = true;
			}
			catch (Exception ex)
			{
				tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ConnectToServices: {0}", ex);
			}
		}

		Subject AutoRoutingSubject
		{
			get { return autoRoutingSubject; }
			set { autoRoutingSubject = value; }
		}

		Address[] AutoRoutableAddresses
		{
			get { return autoRoutableAddresses; }
			set { autoRoutableAddresses = value; }
		}

		public bool IncludeRoutingSubjectNameInLegend
		{
			get { return includeRoutingSubjectNameInLegend; }
			set { includeRoutingSubjectNameInLegend = value; }
		}

		protected override void TriggerInput()
		{
			// The array is read into a local, so the queued request keeps this set even if the
			// field is later replaced or cleared. ToArray hands the service its own copy.
			Address[] addresses = AutoRoutableAddresses;

			if (!connected) return;
			if (addresses != null)
			{
				taskQueue.EnqueueTask(() => routingService.AccessService(service => service.MakeAutoRoute(addresses.ToArray())));
			}
		}

		public void DisableAssembly(SubjectCollection subjects)
		{
			if (!connected) return;
			taskQueue.EnqueueTask(() =>
			{
				// A null or empty collection marks the function invalid without contacting either
				// service.
				if (!HasSubjects(subjects))
				{
					SetInvalid();
					return;
				}

				try
				{
					// The routing session is started only when the query session started. A
					// refusal from either service marks the function invalid.
					if (queryService.AccessService<bool>(service =>
					{
						if (!service.StartSession(subjects))
						{
							SetInvalid();
							return false;
						}
						return true;
					}))
					{
						routingService.AccessService(service =>
						{
							if (!service.StartSession(subjects))
								SetInvalid();
						});
					}
				}
				catch (Exception ex)
				{
					// Only the exception message is logged, and the function falls back to
					// invalid.
					tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ProcessInputSubjects: {0}", ex.Message);
					SetInvalid();
				}
			});
		}

		void UpdateLegend()
		{
			Subject subject = AutoRoutingSubject;
			// With no stored subject there is no name to show, so the legends stay unchanged.
			if (subject == null)
				return;

			taskQueue.EnqueueTask(() => queryService.AccessService<bool>(service =>
			{
				string name = service.GetSubjectName(subject);
				// A null name only logs, leaving validity and legends as they were.
				if (name == null)
				{
					tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
					return false;
				}

				var rar = new AutoRoutingLegendCompactor(name);
				// The compactor's string form follows after a space, for example "Auto-route "
				// plus that text. With the flag off, the legend is just "Auto-route".
				string autoRouteLegend = IncludeRoutingSubjectNameInLegend
					? string.Format("{0} {1}", AutoRouteLegend, rar)
					: AutoRouteLegend;

				SetValidity(true);
				ReplaceLegends(new[] { ShortLegend, autoRouteLegend }, true);
				return true;
			}));
		}

		void SetInvalid()
		{
			SetValidity(false);
			// The two disabled legends replace the short and auto-route pair.
			ReplaceLegends(DisabledLegends, true);
		}

		private void SetSubject(Subject subject, System.Collections.Generic.IEnumerable<Address> addresses)
		{
			AutoRoutingSubject = subject;

			// A null subject invalidates the function, and the stored addresses are left
			// untouched.
			if (AutoRoutingSubject == null)
			{
				SetInvalid();
				return;
			}

			SetAddresses(addresses);
		}

		private void SetAddresses(System.Collections.Generic.IEnumerable<Address> addresses)
		{
			AutoRoutableAddresses = addresses.ToArray();
			// An empty address list invalidates the function; a non-empty one queues a legend
			// refresh for the stored subject.
			if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
			{
				SetInvalid();
				return;
			}

			UpdateLegend();
		}

		private void ClearAddresses()
		{
			AutoRoutableAddresses = null;
			// The addresses are dropped at once, so a later trigger routes nothing, but the
			// invalidation itself runs on the queue.
			taskQueue.EnqueueTask(SetInvalid);
		}

		private class QueryCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback
		{
			readonly BookmarkLoaderDatabaseEditor owner;

			public QueryCallback(BookmarkLoaderDatabaseEditor owner)
			{
				this.owner = owner;
			}

			void IQueryServiceCallback.ProcessMessage(MsgEventArgs message)
			{
				owner.SendMessage(message);
			}

			void IQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] results)
			{
				// The i-th cloned subject is paired with the i-th result, so subjects needs at
				// least results.Length entries in matching order. Each pass overwrites the stored
				// subject, so the last pair wins.
				for (int i = 0; i < results.Length; i++)
				{
					owner.SetSubject(subjects.CloneSubjects()[i], results[i].QueryResults.GetAddresses());
				}
			}

			void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] refreshed)
			{
				// Only the first refreshed result is used, and the stored subject is kept.
				SubjectAndQueryResults results = refreshed.FirstOrDefault();
				if (results != null)
					owner.SetAddresses(results.QueryResults.GetAddresses());
			}

			void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] removed)
			{
				// Any removal clears every stored address, whatever was removed.
				owner.ClearAddresses();
			}

			void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects) { }

			void IQueryServiceCallback.HandleIsSessionBusyChanged(bool busy) { }
		}

		private class RoutingCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
		{
			readonly BookmarkLoaderDatabaseEditor owner;

			public RoutingCallback(BookmarkLoaderDatabaseEditor owner)
			{
				this.owner = owner;
			}

			void IRoutingServiceCallback.ProcessMessage(MsgEventArgs message)
			{
				// Service messages go straight to the owner, as the query callback's do.
				owner.SendMessage(message);
			}
		}
	}
}
