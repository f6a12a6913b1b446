/*
 * Assigner function that shows integer ids on displays as a map. It starts empty, ignores input,
 * and ConnectImage pushes each new id list.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{

	internal class ComponentDictionaryDatabaseEditor : AssignerFunction
	{
		public ComponentDictionaryDatabaseEditor(AssignerRegularity regularity)
			: base(CreateFunctionId(regularity), DisplayAs.Map, emptyIds, InputValidity.ValueHasToBeSigned, OutputValidity.IsSigned, DisplayUnits.Number, LedColourType.None, true
		)
		{ }

		static readonly IntListValueEventArgs emptyIds = new IntListValueEventArgs(new List<int>());

		static FunctionId CreateFunctionId(AssignerRegularity regularity)
		{
			// The regularity only supplies the id's name; the function itself is registered as
			// Background with index and channel zero.
			return new FunctionId(regularity.ToString(), AssignerRegularity.Background, 0, 0);
		}

		public void ConnectImage(IEnumerable<int> ids)
		{
			SendToDisplays(new IntListValueEventArgs(ids.ToList()));
		}

		protected override void Input(ValueEventArgs e)
		{
			// Do nothing
		}
	}
}
