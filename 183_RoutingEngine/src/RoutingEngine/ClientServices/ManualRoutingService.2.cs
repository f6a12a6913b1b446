/*
 * Serves manual routing requests for one client session at a time. Each public operation sets a
 * thread debug name and fetches the session's DeploymentCollectionSymbolSite through
 * DisableProject, then hands the work to it. Exceptions are traced instead of reaching the caller,
 * and the debug name is cleared again at the end. A successful MakeRoutes stores its address array
 * under the signal of the first address. MakeRoutesToMostRecentAddresses later replays that array
 * for the signals carried by the domain of the first selected subject. RoutingServiceBase adds the
 * broadcast of messages to callback subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
	internal sealed class
		ManualRoutingService :
		RoutingServiceBase,
		IManualRoutingService
	{
		private static readonly SeverityTraceSource _s_priroraTraceSource =
			new SeverityTraceSource("ManualRoutingService");

		public ManualRoutingService()
			: base("ManualRoutingService", _s_priroraTraceSource)
		{
			_domainToLastAddressesMade = new Dictionary<Signals, Address[]>();
		}

		protected override DeploymentCollectionSymbolSite SelectProject(SubjectStyle subjectStyle, int sessionId)
		{
			return new
				DeploymentCollectionSymbolSite(this, sessionId,
					ToolbarSerializerSymbolSite.TogglePlugin(subjectStyle, this));
		}

		/// <summary>
		/// The result is true only when the session was found and the form info reports success.
		/// Every other path, including exceptions, falls through to false. Only the replace and
		/// makeAffinityRoute flags vary the behaviour, while the failure policy is fixed.
		/// </summary>
		public bool MakeRoutes(Address[] addresses, bool replace, int operationId, bool makeAffinityRoute, int sessionId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutes");

				DeploymentCollectionSymbolSite formInfo;
				if (DisableProject(sessionId, out formInfo))
				{
					var routingBehaviour =
						new RoutingBehaviour(_c_defaultFailurePolicy,
							replace ? ReplaceMode.Replace : ReplaceMode.NoReplace,
							makeAffinityRoute);
					var routed = formInfo.ClearXmlFileAndSaveStream(addresses, routingBehaviour);
					// Only successful routes are remembered, so a failed attempt never replaces
					// the addresses stored for a signal.
					if (routed)
					{
						RememberLastAddresses(addresses);
					}

					return routed;
				}
			}
			catch (Exception ex)
			{
				_s_priroraTraceSource.TraceEvent(TraceEventType.Error, 0,
					string.Format("MakeRoutes: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}

		/// <summary>
		/// Returns false when there is no selection or no domain for the first subject. It also
		/// returns false when the domain does not carry signals, or when nothing was remembered for
		/// those signals. Only the first selected subject decides which addresses are replayed.
		/// </summary>
		public bool MakeRoutesToMostRecentAddresses(int operationId, int sessionId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutesToMostRecentAddresses");
				DeploymentCollectionSymbolSite formInfo;
				if (DisableProject(sessionId, out formInfo))
				{
					if (formInfo.SelectSelectionAndSaveStream.Count == 0)
					{
						return false;
					}

					var subject = NetworkInfoSymbolSite.DisposeFunction<Subject>(formInfo.SelectSelectionAndSaveStream)[0];

					var domain = RoutingSubjectToDomainConverter.Instance.GetDomainForSubject(subject);
					if (domain == null)
					{
						return false;
					}

					var domainWithSignalPath = domain as ICarriesSignals;
					if (domainWithSignalPath != null)
					{
						var signals = domainWithSignalPath.CarriedSignals;
						Address[] addresses;
						// The lookup needs the domain's CarriedSignals to equal the key taken from
						// SignalOfAddress exactly. The replay always uses NoReplace and no
						// affinity route.
						if (_domainToLastAddressesMade.TryGetValue(signals, out addresses))
						{
							return MakeRoutes(addresses, false, operationId, false, sessionId);
						}
					}
				}
			}
			catch (Exception ex)
			{
				_s_priroraTraceSource.TraceEvent(TraceEventType.Error, 0,
					string.Format("MakeRoutesToMostRecentAddresses: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}

			return false;
		}

		public void UnmakeAllSubjectRoutes(int sessionId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeAllSubjectRoutes");

				DeploymentCollectionSymbolSite formInfo;
				if (DisableProject(sessionId, out formInfo))
				{
					// Nothing happens when DisableProject finds no form info for the session, and
					// the same holds for the two unmake methods below.
					formInfo.DisablePathAndSaveStream();
				}
			}
			catch (Exception ex)
			{
				_s_priroraTraceSource.TraceEvent(TraceEventType.Error, 0,
					string.Format("UnmakeAllSubjectRoutes: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		public void UnmakeSubjectRoutes(Address[] addresses, bool unmakeAffinityRoutes, int sessionId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeSubjectRoutes");

				DeploymentCollectionSymbolSite formInfo;
				if (DisableProject(sessionId, out formInfo))
				{
					formInfo.PublishTextFileAndSaveStream(addresses, unmakeAffinityRoutes);
				}
			}
			catch (Exception ex)
			{
				_s_priroraTraceSource.TraceEvent(TraceEventType.Error, 0,
					string.Format("UnmakeSubjectRoutes: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		public void UnmakeRoutes(Address[] addresses, int sessionId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeRoutes");

				DeploymentCollectionSymbolSite formInfo;
				if (DisableProject(sessionId, out formInfo))
				{
					formInfo.ViewMemoryAndSaveStream(addresses);
				}
			}
			catch (Exception ex)
			{
				_s_priroraTraceSource.TraceEvent(TraceEventType.Error, 0,
					string.Format("UnmakeRoutes: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// Only the first address decides the key. For example, routing [a1, a2] where a1 has
		/// signal S stores the pair under S and overwrites whatever S held before. A zero signal is
		/// not stored.
		/// </summary>
		private void RememberLastAddresses(Address[] addresses)
		{
			// no reason saving empty
			if (addresses.Length == 0)
			{
				return;
			}

			var sig = addresses[0].SignalOfAddress();
			if (sig != 0)
			{
				_domainToLastAddressesMade[sig] = addresses;
			}
		}

		[Export(typeof(IDescribesService))]
		private class
			Descriptor :
			ServiceDescriptor<ManualRoutingService, IManualRoutingService>
		{
		}

		private const FailurePolicy _c_defaultFailurePolicy = FailurePolicy.ReturnFailure;

		/// <summary>
		/// Because the service is per session, each client session keeps its own history. It holds
		/// one address array per signal.
		/// </summary>
		private readonly Dictionary<Signals, Address[]> _domainToLastAddressesMade;
	}

	/// <summary>
	/// A shared base for manual routing services whose per-session form info is a
	/// DeploymentCollectionSymbolSite.
	/// </summary>
	internal abstract class
		RoutingServiceBase : PartitionEventArgsSymbolSite<DeploymentCollectionSymbolSite,
			IRoutingServiceCallback>,
		IRoutingService
	{
		protected RoutingServiceBase(string title, SeverityTraceSource traceSource)
			: base(title, traceSource)
		{
		}

		public override void SendMessage(MsgEventArgs message)
		{
			MakeAnnouncement(subscriber => subscriber.ProcessMessage(message));
		}
	}
}
