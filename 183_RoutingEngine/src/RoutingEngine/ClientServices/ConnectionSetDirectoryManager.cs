/*
 * Exposes the auto-route query service over WCF, with one instance per client session, and builds
 * an OptionsSettingsDirectoryManager for each id through the inherited generic base. Subject names
 * are resolved by converting the subject to a domain and reading that domain's name.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// PerSession gives each client session its own instance, and Single concurrency lets WCF run
	/// only one call at a time on it.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
	internal sealed class ConnectionSetDirectoryManager : WindowDictionaryDirectoryManager<OptionsSettingsDirectoryManager>, IAutoRouteQueryService
	{
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource ("AutoRouteQueryService");

		public ConnectionSetDirectoryManager()
			: base ("AutoRouteQueryService", traceSource)
		{
		}

		protected override OptionsSettingsDirectoryManager GenerateAction (SubjectStyle style, int id)
		{
			// Each created manager receives this service and the given id.
			return new OptionsSettingsDirectoryManager (this, id);
		}

		#region IAutoRouteQueryService members

		string IAutoRouteQueryService.GetSubjectName (Subject subject)
		{
			Domain domain = ConvertSubjectToDomain (subject);
			// Yields null instead of throwing when no domain is found for the subject.
			return domain?.Name;
		}

		#endregion

		#region Auto-describe

		/// <summary>
		/// The MEF export as IDescribesService lets a composition container discover this
		/// descriptor for the service.
		/// </summary>
		[Export (typeof (IDescribesService))]
		private class DirectoryStreamDirectoryManager : ServiceDescriptor<ConnectionSetDirectoryManager, IAutoRouteQueryService>
		{
			public DirectoryStreamDirectoryManager()
			{
			}
		}

		#endregion
	}
}
