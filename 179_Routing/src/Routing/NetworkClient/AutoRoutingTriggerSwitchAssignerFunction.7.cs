/*
 * Drives an auto-route trigger switch from two remote services: a query service that reports which
 * subject and addresses can be auto-routed, and a routing service that performs the route. The
 * constructor queues the connection to both services. Once connected, ProcessInputSubjects starts
 * a session on each service, and the query service's callbacks feed results back through
 * ProcessQueryResult, UpdateAutoRoutableAddresses and ClearAutoRoutableAddresses. Those methods
 * store the current subject and address list and switch the function between an enabled state with
 * "AuRt"/"Auto-route" legends and a disabled state. Pressing the trigger sends the stored
 * addresses to MakeAutoRoute through the PcQueue rather than on the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient
{
	internal sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
	{
		#region Static Fields

		private static readonly SeverityTraceSource tracer =
			new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");

		private const string shortLegend = "AuRt";

		/// <summary>
		/// Short and long legends shown while disabled, in the same order as the pair set in
		/// EnableAutoRouting.
		/// </summary>
		private static readonly string[] disabledLegends = new []
		                                                    {
		                                                    	"None",
		                                                    	"No auto-route"
		                                                    };

		private const string longLegend = "Auto-route";

		#endregion

		#region Properties and Indexers Section

		/// <summary>
		/// Read when the queued enable task runs, not when it is queued; when true, the long legend
		/// gets the compactor's text appended after "Auto-route ".
		/// </summary>
		public bool IncludeRoutingSubjectNameInLegend { get; set; }

		#endregion

		#region Private Fields

		private readonly PcQueue queue;
		/// <summary>
		/// Set only after both connections were configured without an exception; while false,
		/// TriggerInput and ProcessInputSubjects do nothing, and nothing in this class sets it
		/// again after a failure.
		/// </summary>
		private bool isConnected;
		private IAccessesService<IAutoRouteQueryService> queryService;
		private IAccessesService<IAutoRoutingService> routingService;
		private Subject autoRoutingSubject;
		/// <summary>
		/// Null until a query result arrives and again after results are removed; TriggerInput
		/// routes nothing while it is null.
		/// </summary>
		private Address[] autoRoutableAddresses;

		#endregion

		#region Public Constructors

		public AutoRoutingTriggerSwitchAssignerFunction(string name)
			: base(name, AssignerRegularity.Manual,
			       portCount: 0, outputCount: 0,
			       valueOut0: LedStatus.Amber, valueOut1: LedStatus.Green)
		{
			IncludeRoutingSubjectNameInLegend = true;
			queue = new PcQueue("AutoRouting(" + Id + ")", tracer);
			// The connection is queued rather than made in the constructor, so isConnected stays
			// false until that task has run.
			queue.EnqueueTask(ConnectToServices);
		}

		#endregion

		/// <summary>
		/// A null collection and an empty subject array both count as no subjects, which makes
		/// ProcessInputSubjects disable the function.
		/// </summary>
		private static bool HasSubjects(SubjectCollection subjects)
		{
			return subjects != null && subjects.Subjects.Length > 0;
		}

		#region Private Members

		private void ConnectToServices()
		{
			try
			{
				queryService =
					ServiceConnector.ConfigureConnectionToRemoteService
																<IAutoRouteQueryService, IQueryServiceCallback, QueryServiceCallback>(
						new QueryServiceCallback(this));
				routingService =
					ServiceConnector.ConfigureConnectionToRemoteService
																<IAutoRoutingService, IRoutingServiceCallback, RoutingServiceCallback>(
						new RoutingServiceCallback(this));
				isConnected = true;
			}
			catch (Exception exception)
			{
				// The error is only traced; isConnected stays false, leaving the function inert.
				tracer.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", exception);
			}
		}

		#endregion

		#region Overridden Members

		protected override void TriggerInput()
		{
			// when triggered we need to make a call to the server - asynchronously
			// the response is inside a callback therefore nothing to do here
			if (!isConnected)
				return;

			// Copied into a local so the queued task sends the list as it was at trigger time,
			// even if ClearAutoRoutableAddresses nulls the field before the task runs.
			var addresses = AutoRoutableAddresses;
			if (addresses != null)
			{
				queue.EnqueueTask(
                    delegate
                    {
                        routingService.AccessService(
                            delegate (IAutoRoutingService service) { service.MakeAutoRoute(addresses.ToArray()); });
                    });
			}
		}

		#endregion

		private Subject AutoRoutingSubject
		{
			get { return autoRoutingSubject; }
			set { autoRoutingSubject = value; }
		}

		private Address[] AutoRoutableAddresses
		{
			get { return autoRoutableAddresses; }
			set { autoRoutableAddresses = value; }
		}

		private class QueryServiceCallback : ServiceCallback<IAutoRouteQueryService>,
			IQueryServiceCallback
		{
			private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

			public QueryServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
			{
				this.owner = owner;
			}

			void IQueryServiceCallback.ProcessMessage(MsgEventArgs message)
			{
				owner.SendMessage(message);
			}

			void IQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] results)
			{
				// Results and subjects are paired by index, so subjects.Subjects must hold at
				// least as many entries as results; with several results each call overwrites the
				// stored subject and addresses, so the last pair wins.
				for (var index = 0; index < results.Count(); index++)
					owner.ProcessQueryResult(
						subjects.Subjects[index],
						results[index].QueryResults.GetAddresses());
			}

			void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results)
			{
				// Expect only an update on what was auto-routable with the same client subjects
				// so we are looking for the relevant changed subject and its addresses.
				var result = results.FirstOrDefault();
				// An empty array is ignored; only the first result's addresses are used and any
				// further results are dropped.
				if (result != null)
					owner.UpdateAutoRoutableAddresses(result.QueryResults.GetAddresses());
			}

			void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results)
			{
				// Any removal clears the whole address list, whichever results were removed.
				owner.ClearAutoRoutableAddresses();
			}

			void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects)
			{
			}
		}

		private class RoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
		{
			private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

			public RoutingServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
			{
				this.owner = owner;
			}

			void IRoutingServiceCallback.ProcessMessage(MsgEventArgs message)
			{
				owner.SendMessage(message);
			}
		}

		private void EnableAutoRouting()
		{
			// Captured before queuing so the task uses the subject that was current when enabling
			// was requested.
			var subject = AutoRoutingSubject;
			if (subject == null)
				return;

			queue.EnqueueTask(
				delegate
				{
					queryService.AccessService(
						delegate(IAutoRouteQueryService service)
						{
							var subjectName = service.GetSubjectName(subject);
							// If the service cannot name the subject, legends and validity stay as
							// they were and only an error is traced.
							if (subjectName == null)
							{
								tracer.TraceEvent(
									TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
								return false;
							}
							var compactor = new AutoRoutingLegendCompactor(subjectName);
							var legend =
								IncludeRoutingSubjectNameInLegend
									? string.Format("{0} {1}", longLegend, compactor)
									: longLegend;
							// Validity and both legends are updated together; the short legend
							// comes first, matching disabledLegends.
							SetValidity(true);
							ReplaceLegends(new[]
							               {
							               	shortLegend,
							               	legend
							               }, true);
							return true;
						});
				});
		}

		private void DisableAutoRouting()
		{
			SetValidity(false);
			ReplaceLegends(disabledLegends, true);
		}

		private void ProcessQueryResult(Subject subject, IEnumerable<Address> addresses)
		{
			AutoRoutingSubject = subject;
			// A null subject in a result disables the function and keeps the previous address
			// list.
			if (AutoRoutingSubject == null)
			{
				DisableAutoRouting();
				return;
			}
			UpdateAutoRoutableAddresses(addresses);
		}

		private void UpdateAutoRoutableAddresses(IEnumerable<Address> addresses)
		{
			// An empty sequence disables the function; any non-empty list queues an enable, which
			// asks the service for the subject name again each time.
			AutoRoutableAddresses = addresses.ToArray();
			if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
			{
				DisableAutoRouting();
				return;
			}
			EnableAutoRouting();
		}

		private void ClearAutoRoutableAddresses()
		{
			AutoRoutableAddresses = null;
			// Addresses are nulled immediately so a trigger right after this sends nothing, while
			// the disable itself is queued.
			queue.EnqueueTask(DisableAutoRouting);
		}

		public void ProcessInputSubjects(SubjectCollection subjects)
		{
			if (!isConnected)
				return;

			queue.EnqueueTask(
				delegate
				{
					// The subject check runs inside the task, so a null collection is also handled
					// there.
					if (!HasSubjects(subjects))
					{
						DisableAutoRouting();
						return;
					}
					try
					{
						// Connect to query service running on remote PC
						var started = queryService.AccessService(
							service =>
							{
								if (!service.StartSession(subjects))
								{
									DisableAutoRouting();
									return false;
								}
								return true;
							});
						// The routing session starts only after the query session succeeded; a
						// failed query start has already disabled the function.
						if (!started)
							return;
						// Connect to routing service running on remote PC
						routingService.AccessService(
							delegate(IAutoRoutingService service)
							{
								// A failure here disables the function even though the query
								// session was started.
								if (!service.StartSession(subjects))
									DisableAutoRouting();
							});
					}
					catch (Exception exception)
					{
						// Only the exception message is traced; the function's state is left
						// unchanged.
						tracer.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", exception.Message);
					}
				});
		}
	}
}
