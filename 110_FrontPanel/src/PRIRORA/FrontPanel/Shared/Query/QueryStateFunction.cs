/*
 * Boolean switch, false by default, published through an assigner switch function with no storage
 * or grouping. It only holds state, because its hardware update does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Query
{
	/// <summary>
	/// Switch that follows query state.
	/// </summary>
	public class QueryStateFunction : BoolGenericFunction
	{
		public QueryStateFunction(string name, AssignerRegularity regularity, int regular, int index)
			: base(BoolValueEventArgs.False, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, new[] { "Qury", "Query State" }, this),
				   new NoGenericStorage(this),
				   new NoGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
		}
	}
}
