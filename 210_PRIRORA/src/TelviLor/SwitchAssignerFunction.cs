/*
 * Assigner function shown as a switch, with valid input and output, unknown units and no LED
 * colour set; its Input override ignores every incoming value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TelviLor
{
    class SwitchAssignerFunction : AssignerFunction
	{
		public SwitchAssignerFunction(string name, AssignerRegularity regularity, int channel, int index) : base(name, regularity, channel, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
		}
		protected override void Input(ValueEventArgs e)
		{
		}
	}
}
