/*
 * Constructing this creates one "FXSlots.RackElement" string display function for every rack-slot
 * regular. Each shows the rack element number that EffectsRackMap gives for that slot.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
	public class RackElementLabelFunctions
	{
		private static bool swapUser=false;
		private static readonly AssignerRegularity module = AssignerRegularity.PerRackSlot;

		public RackElementLabelFunctions()
		{
			swapUser=true;
			const string Name = "FXSlots";
			CreateLabelFunctions(Name);
		}

		private void CreateLabelFunctions(string prefix)
		{
			foreach(var rack in AssignerRegularityHelper.AllRegulars(module))
			{
				int interfaceRegular;
				int rackElementRegular;
				EffectsRackMap.GetRackAndRackElement(rack, out interfaceRegular, out rackElementRegular);
				// The number is padded to two digits, so rack element 3 shows as "03".
				new StringDisplayAssignerFunction(prefix + ".RackElement", module, rack, 0, new TextValueEventArgs(string.Format("{0:00}", rackElementRegular)), null);
			}
		}
	}
}
