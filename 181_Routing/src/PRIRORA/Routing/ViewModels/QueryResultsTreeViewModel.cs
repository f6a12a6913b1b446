namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;

	/// <summary>
	/// Query results shown as trees (written from its caller, 253's SingleSubjectRoutingViewModel):
	/// every node of every tree can be selected, depth first.
	/// </summary>
	public class QueryResultsTreeViewModel : QueryResultsViewModel
	{
		public QueryResultsTreeViewModel(IoStyle resultsIoStyle)
			: base(resultsIoStyle)
		{
		}

		protected override IEnumerable<RoutingQueryResultViewModel> SelectableResults
		{
			get { return Results.SelectMany(DepthFirst); }
		}

		private static IEnumerable<RoutingQueryResultViewModel> DepthFirst(RoutingQueryResultViewModel node)
		{
			return new[] { node }.Concat(node.SelectMany(DepthFirst));
		}
	}
}
