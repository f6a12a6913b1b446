namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.RemotingFramework;
	using PRIRORA.Severity;
	using PRIRORA.SolraLor;
	using PRIRORA.UtilsLib;
	using Remote.Querying;

	/// <summary>
	/// Client of the domain display-name query service (written from its caller,
	/// RoutedDomainsQueryViewModel): it connects on construction and asks the service for the
	/// display names of domains.
	/// </summary>
	public class DomainDisplayStringQueryViewModel
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DomainDisplayStringQueryViewModel", SourceLevels.Warning);

		private readonly ServiceClientContext context;

		private readonly IAccessesService<IDomainDisplayNameQueryService> serviceAccessor;

		public DomainDisplayStringQueryViewModel(IServiceClientContextProvider contextProvider)
		{
			context = contextProvider.GetServiceClientContext(GetType().ToString());
			serviceAccessor = ServiceConnector.ConfigureConnectionToRemoteService<IDomainDisplayNameQueryService>();
		}

		/// <summary>
		/// The display names of the domains at the addresses; null while the service is not available.
		/// </summary>
		public IEnumerable<string> GetDisplayNames(IEnumerable<Address> addresses)
		{
			string[] names = null;
			if (!serviceAccessor.AccessService(service => { names = service.GetDomainDisplayNames(addresses.ToArray()).ToArray(); }))
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "GetDisplayNames: no display-name query service for {0}", context);
			}

			return names;
		}
	}
}
