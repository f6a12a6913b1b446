namespace PRIRORA.Routing.ViewModels.ResultPicking
{
	/// <summary>
	/// How a result picker picks the selected results to route (written from its callers, the
	/// result pickers).
	/// </summary>
	public class PickResultsOptions
	{
		/// <summary>
		/// Only a result the subjects can be routed with is picked.
		/// </summary>
		public bool Routable { get; set; }

		/// <summary>
		/// An I/O is narrowed to its first route.
		/// </summary>
		public bool SingleRouteOnly { get; set; }

		/// <summary>
		/// The range of results from the picked one on is picked, not the one alone.
		/// </summary>
		public bool Exhaustive { get; set; }
	}
}
