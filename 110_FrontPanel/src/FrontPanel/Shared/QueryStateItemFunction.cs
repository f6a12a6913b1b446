/*
 * Text function whose value starts as the given query state project item id. It is published
 * through an assigner text function and has no storage or grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
	/// <summary>
	/// Text function holding the query state project item.
	/// </summary>
	class QueryStateItemFunction : TextGenericFunction
	{
		public QueryStateItemFunction(string handlerName, AssignerRegularity priority, int order, int ordinal, string queryStateProjectItemId) : base(new TextValueEventArgs(queryStateProjectItemId))
		{
			SetFunctions(new TextGenericAssignerFunction(handlerName, priority, order, ordinal, new[] { "QryS", "Query State" }, this),
						 new NoGenericStorage(this),
						 new NoGenericGrouping(this));
		}

		/// <summary>
		/// Holds the value only; there is no hardware to update.
		/// </summary>
		protected override void UpdateHardware()
		{
		}
	}
}
