namespace PRIRORA.Routing.ViewModels
{
	/// <summary>
	/// The service clients of the query view models (written from its callers,
	/// RoutedDomainsQueryViewModel and 031's RoutesQueryViewModel): the context provider that the
	/// clients of the routes query service connect with.
	/// </summary>
	public sealed class QueryServiceClientProvider
	{
		private static readonly QueryServiceClientProvider instance = new QueryServiceClientProvider();

		private QueryServiceClientProvider()
		{
			RoutedServiceClient = new ServiceClientContextProvider("RoutedServiceClient");
		}

		public static QueryServiceClientProvider Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The context provider of the routes query clients.
		/// </summary>
		public IServiceClientContextProvider RoutedServiceClient { get; private set; }
	}
}
