/*
 * A text function that shows a query state string, starting with the text it is given, with no
 * storage and no grouping. UpdateHardware is empty, so setting the text only changes what is
 * displayed.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.SwitchFollowing
{
	class QueryStateFunction : TextGenericFunction
	{
		public QueryStateFunction(string defaultHeader, AssignerRegularity regularity, int group, int regular, string initialText)
			: base(new TextValueEventArgs(initialText), false)
		{
			SetFunctions(new TextGenericAssignerFunction(defaultHeader, regularity, group, regular, s_children, this),
						 new NoGenericStorage(this),
						 new NoGenericGrouping(this));
		}

		static readonly string[] s_children = { "QryS", "Query State" };

		protected override void UpdateHardware()
		{
		}
	}
}
