/*
 * An assigner function that shows a number, starting at 0. Values reach its displays only through
 * AddAspectAndTestStream, and anything received through Input is dropped.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class CommandSerializerRegistryTree : AssignerFunction
	{
		public CommandSerializerRegistryTree(string name, int regular,
			AssignerRegularity regularity, int instance)
            : base(name, regularity, regular, instance, DisplayAs.Text,
                new IntValueEventArgs(0), InputValidity.NumberOptional, OutputValidity.Number, DisplayUnits.Amber, LedColourType.Off)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
		}

		public void AddAspectAndTestStream(int value)
		{
			SendToDisplays(new IntValueEventArgs(value));
		}
	}
}
