/*
 * Connects to a remote auto-route query service and a routing service, learns which addresses
 * apply to an incoming subject collection, and asks for a route to those addresses when the switch
 * is triggered. Each call to the services is queued on taskQueue. The constructor queues the
 * connection, ProcessInputSubjects queues the start of a query session and then a routing session,
 * and TriggerInput queues the routing request with the last stored addresses. Query results arrive
 * through QueryServiceCallback, which stores the subject and its addresses. It then either queues
 * an EnableFunctionTask that fetches the subject name, marks the function valid and shows the
 * auto-route legends, or marks the function invalid with the no-auto-route legends. Both public
 * entry points do nothing until servicesConnected has been set.
 */
#region Using Directives


using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

#endregion // Using Directives


namespace Routing.NetworkClient
	{
	/// <summary>
	/// Provides a trigger switch Assigner function that determines the <b>AutoRoutableAddresses</b> of a <see cref="SubjectCollection"/> object and then enables routing to those Addresses.
	/// </summary>
	internal sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
		{
		#region Construction

		/// <summary>
		/// Initialises a new instance of the <see cref="AutoRoutingTriggerSwitchAssignerFunction"/> class.
		/// </summary>
		public AutoRoutingTriggerSwitchAssignerFunction(string name)
			: base(name, AssignerRegularity.Input1, minimumInputSignals: 0, maximumInputSignals: 0, enabledLegend: LedStatus.Green, disabledLegend: LedStatus.Red, autoFallLegend: null)
			{
			this.IncludeRoutingSubjectNameInLegend	=	true;
			this.taskQueue			=	new PcQueue($"AutoRouting({this.Id})", AutoRoutingTriggerSwitchAssignerFunction.trace, ThreadPriority.Normal);

			// Connecting runs on the queue, so the constructor returns before any service is
			// configured and servicesConnected is still false.
			this.taskQueue.EnqueueTask(this.ConnectToServices);
			}

		#endregion // Construction

		#region Fields

		private static readonly SeverityTraceSource trace	=	new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");

		private const string					AutoRouteShortLegend						=	"AuRt";
		private const	string					AutoRouteLegend						=	"Auto-route";

		/// <summary>
		/// Short and long entries in the same order as the enabled pair built in ApplySubjectName,
		/// so each legend slot is replaced by its counterpart.
		/// </summary>
		private static readonly	string[] noAutoRouteLegends	= { "None", "No auto-route" };

		private IAccessesService<IAutoRouteQueryService>			queryServiceAccess;
		private IAccessesService<IAutoRoutingService>				routingServiceAccess;

		private	readonly PcQueue								taskQueue;

		/// <summary>
		/// Set only after both connections are configured; if connecting throws, it stays false and
		/// every later input or trigger is dropped.
		/// </summary>
		private	bool															servicesConnected;
		private Subject												autoRoutingSubject;
		/// <summary>
		/// Null until query results arrive and again after ClearAutoRoutableAddresses; after
		/// results it holds an array that may be empty.
		/// </summary>
		private Address[]											autoRoutableAddresses;
		private bool													includeRoutingSubjectNameInLegend;
		#endregion
	
		#region Static Methods

		private static bool HasSubjects([In] SubjectCollection subjects)
			{
			// Null and empty collections both count as having no subjects, which StartSessionsTask
			// turns into a disable.
			return	(subjects != null) && (subjects.Count > 0);
			}

		#endregion // Static Methods

		#region Methods

		/// <summary>
		/// Attempts to connect to the remote services used to perform routing queries and auto-routing.
		/// </summary>
		private void ConnectToServices()
			{
			try
				{
				this.queryServiceAccess = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IQueryServiceCallback, QueryServiceCallback>(new QueryServiceCallback(this));
				// Attempted only if the query connection did not throw; if this line throws,
				// queryServiceAccess is kept but the connected flag stays false.
				this.routingServiceAccess						=	ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, RoutingServiceCallback>(new RoutingServiceCallback(this));

				this.servicesConnected	=	true;
				}
			catch (Exception e)
				{	
				AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, $"ConnectToServices: {e}");
				}
			}

		#endregion // Methods

		#region Properties

		private Subject AutoRoutingSubject
			{
			get => this.autoRoutingSubject;
			set => this.autoRoutingSubject = value;
			}

		private Address[] AutoRoutableAddresses
			{
			get => this.autoRoutableAddresses;
			set => this.autoRoutableAddresses = value;
			}

		/// <summary>
		/// Gets or sets a value indicating whether the name of the <see cref="SubjectCollection"/> object to which auto-routing has
		/// been applied is to be included in the <see cref="AssignableFunction.Legends"/> of the
		/// <see cref="AutoRoutingTriggerSwitchAssignerFunction"/> object.
		/// </summary>
		/// <value>
		/// <para><b>True</b> if the name of the <see cref="SubjectCollection"/> object to which auto-routing has been applied is to be included in
		/// <see cref="AssignableFunction.Legends"/>;</para>
		/// <para>otherwise, <b>false</b>.</para>
		/// </value>
		public bool IncludeRoutingSubjectNameInLegend
			{
			get => this.includeRoutingSubjectNameInLegend;
			set => this.includeRoutingSubjectNameInLegend = value;
			}

		#endregion // Properties

		#region AutoRoutingTriggerSwitchAssignerFunction Members

		/// <summary>
		/// Queues a call to <see cref="IAutoRoutingService.MakeAutoRoute"/> with the current
		/// <see cref="AutoRoutingTriggerSwitchAssignerFunction.AutoRoutableAddresses"/>, if any.
		/// </summary>
		protected override void TriggerInput()
			{
			AutoRoutingTriggerSwitchAssignerFunction.MakeAutoRouteTask	TScontext	=	new AutoRoutingTriggerSwitchAssignerFunction.MakeAutoRouteTask();
			TScontext.owner	=	this;
			
			// Triggers that arrive before the connection has succeeded are discarded, not
			// deferred.
			if (!this.servicesConnected)
				return;

			// Takes the array reference now; a later clear nulls the field but not this queued
			// request.
			TScontext.addresses							=	this.AutoRoutableAddresses;

			// Null means no results yet or results removed, so nothing is queued; an empty array
			// is still queued.
			if (TScontext.addresses != null)
				this.taskQueue.EnqueueTask(TScontext.Run);
			}

		#endregion // AutoRoutingTriggerSwitchAssignerFunction Members

		#region Subject Methods

		/// <summary>
		/// Queues the start of query and routing sessions for the provided <see cref="SubjectCollection"/> object.
		/// </summary>
		/// <param name="subjects">
		/// A <see cref="SubjectCollection"/> object containing the <see cref="Address"/> objects specifying the Addresses to which auto-routing
		/// is to be applied.
		/// </param>
		public void ProcessInputSubjects([In] SubjectCollection subjects)
			{
			AutoRoutingTriggerSwitchAssignerFunction.StartSessionsTask	TScontext	=	new AutoRoutingTriggerSwitchAssignerFunction.StartSessionsTask();
			TScontext.subjects								=	subjects;
			TScontext.owner															=	this;

			if (!this.servicesConnected)
				return;

			this.taskQueue.EnqueueTask(TScontext.Run);
			}

		/// <summary>
		/// Queues a call to <see cref="IAutoRouteQueryService.GetSubjectName"/> for <see cref="AutoRoutingSubject"/>, which sets
		/// <see cref="TriggerSwitchAssignerFunction.Valid"/> to <b>true</b> and replaces the <see cref="AssignableFunction.Legends"/>
		/// of this <see cref="AutoRoutingTriggerSwitchAssignerFunction"/> object with the auto-route legends.
		/// </summary>
		private void EnableAutoRoutingFunction()
			{
			AutoRoutingTriggerSwitchAssignerFunction.EnableFunctionTask	TScontext	=	new AutoRoutingTriggerSwitchAssignerFunction.EnableFunctionTask();
			TScontext.owner			=	this;
			TScontext.subject						=	this.AutoRoutingSubject;
			
			// Without a subject there is no name to fetch, and validity and legends stay as they
			// are.
			if (TScontext.subject == null)
				return;

			this.taskQueue.EnqueueTask(TScontext.Run);
			}

		/// <summary>
		/// Applied immediately by direct callers, and later through the queue when called from
		/// ClearAutoRoutableAddresses.
		/// </summary>
		private void DisableAutoRoutingFunction()
			{
			this.SetValidity(false);
			this.ReplaceLegends(noAutoRouteLegends, true);
			}

		/// <summary>
		/// A null subject disables the function and leaves the stored addresses untouched;
		/// otherwise the addresses decide between enabling and disabling.
		/// </summary>
		private void SetAutoRoutingSubject(Subject subject, IEnumerable<Address> addresses)
			{
			this.AutoRoutingSubject	=	subject;
			
			if (this.AutoRoutingSubject == null)
				this.DisableAutoRoutingFunction();
			else
				this.SetAutoRoutableAddresses(addresses);
			}

		private void SetAutoRoutableAddresses(IEnumerable<Address> addresses)
			{
			// ToArray copies the sequence and never yields null, so three addresses lead to
			// enabling and zero addresses give an empty array and disable.
			this.AutoRoutableAddresses	=	addresses.ToArray();
			
			if ((this.AutoRoutableAddresses != null) && (this.AutoRoutableAddresses.Length > 0))
				this.EnableAutoRoutingFunction();
			else
				this.DisableAutoRoutingFunction();
			}

		private void ClearAutoRoutableAddresses()
			{
			this.AutoRoutableAddresses	=	null;
			// The field is cleared at once so TriggerInput stops queuing routes; the invalid state
			// and legends follow when the queue runs.
			this.taskQueue.EnqueueTask(this.DisableAutoRoutingFunction);
			}

		#endregion // Subject Methods
		
		#region Callback Class

		/// <summary>
		/// Turns query-service notifications into state changes on the owner and forwards messages
		/// unchanged through SendMessage.
		/// </summary>
		private sealed class QueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback
			{
			private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

			public QueryServiceCallback([In] AutoRoutingTriggerSwitchAssignerFunction owner)
				{
				this.owner				=	owner;
				}

			void IQueryServiceCallback.ProcessMessage(MsgEventArgs message)
				{
				this.owner.SendMessage(message);
				}

			void IQueryServiceCallback.HandleQueryResults([In] SubjectCollection subjects, [In] SubjectAndQueryResults[] results)
				{
				// Pairs each result with the subject at the same index of a fresh clone; each pass
				// overwrites the stored subject, so the last pair decides the final state.
				for (int TSCx = 0; TSCx < results.Length; TSCx++)
					this.owner.SetAutoRoutingSubject(subjects.CloneSubjects()[TSCx], results[TSCx].QueryResults.GetAddresses());
				}

			void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results)
				{
				// Only the first refreshed result is used; the current subject is kept, so any
				// enable task reuses it. An empty array changes nothing.
				SubjectAndQueryResults TSCvar	=	results.FirstOrDefault();
				if (TSCvar != null)
					this.owner.SetAutoRoutableAddresses(TSCvar.QueryResults.GetAddresses());
				}

			void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results)
				{
				// The removed results are not inspected; any removal clears all stored addresses.
				this.owner.ClearAutoRoutableAddresses();
				}

			/// <summary>
			/// Refreshed subjects and busy-state changes do not alter the function.
			/// </summary>
			void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects)
				{
				}

			void IQueryServiceCallback.HandleIsSessionBusyChanged(bool isBusy)
				{
				}
			}

		private sealed class RoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
			{
			private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

			public RoutingServiceCallback([In] AutoRoutingTriggerSwitchAssignerFunction owner)
				{
				this.owner				=	owner;
				}

			void IRoutingServiceCallback.ProcessMessage(MsgEventArgs message)
				{
				this.owner.SendMessage(message);
				}
			}

		#endregion // Callback Classes

		#region MakeAutoRouteTask

		/// <summary>
		/// Carries the state for one queued routing request, so each queue item uses the addresses
		/// captured by its own trigger.
		/// </summary>
		private sealed class MakeAutoRouteTask
			{
			public AutoRoutingTriggerSwitchAssignerFunction owner;
			public Address[] addresses;
			public Action<IAutoRoutingService> makeAutoRouteAction;

			internal void Run()
				{
				// The delegate is created on the first Run and kept in the field; AccessService
				// supplies the routing service to MakeAutoRoute.
				owner.routingServiceAccess.AccessService(makeAutoRouteAction ?? (makeAutoRouteAction = MakeAutoRoute));
				}

			internal void MakeAutoRoute(IAutoRoutingService service)
				{
				// The captured array is copied again, so the service receives its own array.
				service.MakeAutoRoute(addresses.ToArray());
				}
			}

		#endregion

		#region StartSessionsTask

		private sealed class StartSessionsTask
			{
			public SubjectCollection subjects;
			public AutoRoutingTriggerSwitchAssignerFunction owner;
			
			public Func<IAutoRouteQueryService, bool>	startQuerySessionFunc;
			public Action<IAutoRoutingService> startRoutingSessionAction;

			internal void Run()
				{ 
				// Empty or null input switches the function off instead of starting sessions.
				if (!AutoRoutingTriggerSwitchAssignerFunction.HasSubjects(subjects))
					{
					owner.DisableAutoRoutingFunction();
					return;
					}
			
				try
					{
					// The routing session starts only when the query access returns true; when a
					// start is refused, StartQuerySession has already disabled the function.
					if (owner.queryServiceAccess.AccessService(startQuerySessionFunc ?? (startQuerySessionFunc = StartQuerySession)))
						owner.routingServiceAccess.AccessService(startRoutingSessionAction ?? (startRoutingSessionAction = StartRoutingSession));
					}
				catch (Exception e)
					{
					AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, $"ProcessInputSubjects: {e.Message}");
					// A failure in either start drops the stored addresses, so later triggers
					// queue nothing until new results arrive.
					owner.ClearAutoRoutableAddresses();
					}
				}

			internal bool StartQuerySession(IAutoRouteQueryService service)
				{
				if (((IService)service).StartSession(this.subjects))
					{
					return true;
					}

				owner.DisableAutoRoutingFunction();
				return false;
				}

			internal void StartRoutingSession(IAutoRoutingService service)
				{
				if (((IService)service).StartSession(this.subjects))
					{
					return;
					}

				owner.DisableAutoRoutingFunction();
				}
			}

		#endregion

		#region EnableFunctionTask

		/// <summary>
		/// The subject is captured when the task is queued, so a later change to AutoRoutingSubject
		/// does not affect this task.
		/// </summary>
		private sealed class EnableFunctionTask
			{
			public AutoRoutingTriggerSwitchAssignerFunction owner;
			public Subject subject;
			
			public Func<IAutoRouteQueryService, bool>					applySubjectNameFunc;

			internal void Run()
				{
				owner.queryServiceAccess.AccessService(applySubjectNameFunc ?? (applySubjectNameFunc = ApplySubjectName));
				}

			internal bool ApplySubjectName(IAutoRouteQueryService service)
				{
				string TSCvar	=	service.GetSubjectName(subject);
				// A null name leaves validity and legends unchanged; Run does not read the false
				// result.
				if (TSCvar == null)
					{
					AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, $"Session has started, but auto-routing function could not be enabled.");
					return false;
					}
			
				AutoRoutingLegendCompactor TSCtool	=	new AutoRoutingLegendCompactor(TSCvar);
				this.owner.SetValidity(true);
				// With the constructor default of true, the long legend is "Auto-route" followed
				// by the compactor's text for the name; otherwise it is just "Auto-route". The
				// short legend is always AuRt.
				string TSCstr	=	this.owner.IncludeRoutingSubjectNameInLegend ? $"{AutoRouteLegend} {TSCtool}" : AutoRouteLegend;
				this.owner.ReplaceLegends(new[] { AutoRouteShortLegend, TSCstr }, true);
				return true;
				}
			}

		#endregion
		}
	}
