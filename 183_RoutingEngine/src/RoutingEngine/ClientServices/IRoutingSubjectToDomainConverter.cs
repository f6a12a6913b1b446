/*
 * Resolves the routing Domain that a Subject belongs to, and runs automatic routing requests for
 * client sessions. RoutingSubjectToDomainConverter is a single shared instance. At construction it
 * gathers source and destination converters from every imported registrant, and it then serves
 * lookups through its static Instance. AutoRoutingService is a per-session service. It hands each
 * session an AutoRoutingFormInfo, which checks the requested destinations under a lock and then
 * routes the subjects outside that lock. Afterwards it takes the lock again to report failures to
 * the client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Responsible for keeping track of the converters used to convert a Subject to a Domain.
	/// </summary>
	[global::System.ComponentModel.Composition.Export(typeof(IServerBootstrapComponent))]
	[global::System.ComponentModel.Composition.PartCreationPolicy(
		global::System.ComponentModel.Composition.CreationPolicy.Shared)]
	[global::System.ComponentModel.Composition.Export]
	internal sealed class RoutingSubjectToDomainConverter : ServerBootstrapComponent
	{
		/// <summary>
		/// The lookup tables are filled only here. Each registrant gets both the source and the
		/// destination registry, so converters added after construction are never seen.
		/// </summary>
		[global::System.ComponentModel.Composition.ImportingConstructor]
		private RoutingSubjectToDomainConverter([global::System.ComponentModel.Composition.ImportMany] IEnumerable<IRegistersSubjectToDomainConverters> subjectToDomainConverters)
		{
			// The assert checks that only one instance is ever built, since Instance is
			// overwritten just below.
			PriroraAssert.Assert(Instance == null, "Instance == null");

			Instance = this;

			foreach (var registrant in subjectToDomainConverters)
			{
				registrant.RegisterSourceConverters(_sourceRegistry);
				registrant.RegisterDestConverters(_destRegistry);
			}
		}

		/// <summary>
		/// Set by the constructor. It stays null until the composition container has created the
		/// shared part.
		/// </summary>
		public static RoutingSubjectToDomainConverter Instance { get; private set; }

		private static readonly SeverityTraceSource _s_priroraTraceSource =
			new SeverityTraceSource("RoutingSubjectToDomainConverter");

		public DomainsManager DomainsManager
		{
			get { return CoreComponentsImporter.DomainsManager; }
		}

		/// <summary>
		/// The RoutingSubject test comes first, so an object matching both types takes the
		/// converter path. A subject of any other type gives null.
		/// </summary>
		public Domain GetDomainForSubject(Subject subject)
		{
			PriroraAssert.Assert(subject != null, "subject != null");

			var routingSubject = subject as RoutingSubject;
			if (routingSubject != null)
			{
				return GetDomainForRoutingSubject(routingSubject);
			}

			var addressedSubject = subject as AddressedSubject;
			if (addressedSubject != null)
			{
				return GetDomainForAddressedSubject(addressedSubject);
			}

			return null;
		}

		private Domain GetDomainForRoutingSubject(RoutingSubject subject)
		{
			PriroraAssert.Assert(subject != null, "routingSubject != null");
			// A null converter, whether from NoIO or from the registry, makes the result null
			// without tracing.
			var converter = GetConverter(subject.Regularity, subject.IOStyle);
			if (converter == null)
			{
				return null;
			}

			var domain = converter(subject);

			_s_priroraTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Found domain \"{0}\" associated with \"{1}\"", domain,
				subject);

			return domain;
		}

		/// <summary>
		/// InputOnly uses the source registry and OutputOnly uses the destination registry. Any
		/// IoStyle value other than the three listed throws, and GetDomainForSubject does not catch
		/// that.
		/// </summary>
		private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioMask)
		{
			switch (ioMask)
			{
				case RoutingAssignerArgs.IoStyle.NoIO:
					return null;
				case RoutingAssignerArgs.IoStyle.InputOnly:
					return _sourceRegistry.GetConverter(regularity);
				case RoutingAssignerArgs.IoStyle.OutputOnly:
					return _destRegistry.GetConverter(regularity);
			}

			throw new ArgumentOutOfRangeException();
		}

		private Domain GetDomainForAddressedSubject(AddressedSubject addressedSubject)
		{
			PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");
			return DomainsManager.GetDomain(addressedSubject.Address);
		}

		#region Fields

		private readonly ConverterRegistry<AssignerRegularity> _sourceRegistry = new ConverterRegistry<AssignerRegularity>();

		private readonly ConverterRegistry<AssignerRegularity> _destRegistry = new ConverterRegistry<AssignerRegularity>();

		#endregion
	}

	/// <summary>
	/// WCF makes one instance per client session and lets it handle only one call at a time.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
	internal sealed class
		AutoRoutingService :
		PartitionEventArgsSymbolSite<AutoRoutingFormInfo,
			IRoutingServiceCallback>,
		IAutoRoutingService
	{
		private static readonly SeverityTraceSource _s_priroraTraceSource =
			new SeverityTraceSource("AutoRoutingService");

		public AutoRoutingService()
			: base("AutoRoutingService", _s_priroraTraceSource)
		{
		}

		public override void SendMessage(MsgEventArgs message)
		{
			MakeAnnouncement(subscriber => subscriber.ProcessMessage(message));
		}

		[global::System.ComponentModel.Composition.Export(typeof(IDescribesService))]
		private class
			Descriptor :
			ServiceDescriptor<AutoRoutingService, IAutoRoutingService>
		{
		}

		/// <summary>
		/// Each session gets its own form info, which uses the auto-routing subject-to-domain
		/// mapper.
		/// </summary>
		protected override AutoRoutingFormInfo SelectProject(SubjectStyle subjectStyle, int sessionId)
		{
			return new AutoRoutingFormInfo(this, sessionId,
				new AutoRoutingSubjectsToDomainsMapper(this));
		}

		/// <summary>
		/// Exceptions are traced and not rethrown, so a failing call looks the same to the client
		/// as one whose session was not found.
		/// </summary>
		public void MakeAutoRoute(AutoRoute[] autoRoutes, int sessionId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("AutoRoutingService.MakeAutoRoute");

				AutoRoutingFormInfo formInfo;
				if (DisableProject(sessionId, out formInfo))
				{
					formInfo.MakeAutoRoute(autoRoutes);
				}
			}
			catch (Exception ex)
			{
				_s_priroraTraceSource.TraceEvent(TraceEventType.Error, 0,
					string.Format("MakeAutoRoute: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}
	}

	internal sealed class AutoRoutingFormInfo : StoreScopeSymbolSite
	{
		private const string _c_makeRoutesOperation = "Failed to make route(s)";

		internal AutoRoutingFormInfo(
			ISessionContext sessionContext, int sessionId, SubjectsToDomainsMapper subjectsToDomains)
			: base(sessionContext, sessionId, subjectsToDomains)
		{
		}

		/// <summary>
		/// Subject and target for route i sit at index i of the two arrays. The result is true only
		/// when every routing result is RouteMapped. For example, three routes with two mapped and
		/// one failing return false and send one error message. An empty array returns false
		/// through LoadDomainsOk.
		/// </summary>
		public bool MakeAutoRoute(AutoRoute[] autoRoutes)
		{
			var affectedSubjects = autoRoutes.Select(route => route.Subject).ToArray();
			var destinations = autoRoutes.Select(route => route.Target).ToArray();
			Router routingContext;
			List<Result> routingResults;
			bool failedAutoRoutes;
			// The lock covers only the checks and the read of the routing context. The routing
			// itself runs outside it.
			lock (rootHandlerAndoptionsCache)
			{
				if (!LoadServerAndSaveStream)
				{
					return false;
				}

				if (!LoadDomainsOk(destinations, _c_makeRoutesOperation))
				{
					return false;
				}

				routingContext = Context.RoutingContext;
			}

			routingResults = new List<Result>();
			using (var router = new AddressRouter(destinations, routingContext))
			{
				routingResults.AddRange(router.MakeRoutes(affectedSubjects, null));
			}

			// This is computed outside the lock from the local list, so it needs no shared state.
			failedAutoRoutes = routingResults.Any(result => result != Result.RouteMapped);

			if (failedAutoRoutes)
			{
				lock (rootHandlerAndoptionsCache)
				{
					// This is read again because the lock was released while routing ran.
					if (LoadServerAndSaveStream)
					{
						AssembleErrors(_c_makeRoutesOperation, routingResults);
					}
				}
			}

			return !failedAutoRoutes;
		}

		/// <summary>
		/// A null or empty array sends an error to the client. A list containing
		/// Address.FullyMasked fails silently, so [a, FullyMasked] returns false with no message.
		/// </summary>
		private bool LoadDomainsOk(Address[] domains, string operation)
		{
			if (domains == null)
			{
				string msg = operation + ": provided domains are invalid";
				TraceSource.TraceEvent(TraceEventType.Error, 0, msg);
				Context.SendMessage(new ErrorMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Long));

				return false;
			}

			if (domains.Length == 0)
			{
				string msg = operation + ": no domains provided for routing";
				TraceSource.TraceEvent(TraceEventType.Error, 0, msg);
				Context.SendMessage(new ErrorMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Long));
				return false;
			}

			return domains.All(d => !d.Equals(Address.FullyMasked));
		}

		/// <summary>
		/// One message is sent per distinct non-ok result, carrying its total count, so three
		/// identical failures produce one message with count 3.
		/// </summary>
		private void AssembleErrors(string operation, IEnumerable<Result> results)
		{
			var resultToCount = new Dictionary<Result, int>();
			var nonSuccessResults = results.WhereNotOk();
			foreach (var nonOkResult in nonSuccessResults)
			{
				if (resultToCount.ContainsKey(nonOkResult))
				{
					resultToCount[nonOkResult]++;
				}
				else
				{
					resultToCount[nonOkResult] = 1;
				}
			}

			foreach (var resultAndCount in resultToCount)
			{
				var msg = string.Format("{0}: {1} (count {2})", operation, resultAndCount.Key,
					resultAndCount.Value);
				TraceSource.TraceEvent(TraceEventType.Error, 0, msg);
				Context.SendMessage(new ErrorMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Long));
			}
		}
	}
}
