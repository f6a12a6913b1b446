/*
 * An assigner function that ignores its input, starts at zero and pushes each integer given to
 * PrintMethod straight to its displays as an integer value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class Addin : AssignerFunction
	{
		public Addin(string name, int regular, AssignerRegularity regularity,
			int channel)
			: base(name, regularity, regular, channel,
				DisplayAs.SingleText, new IntValueEventArgs(0),
				InputValidity.Optional, OutputValidity.Required,
				DisplayUnits.U2, LedColourType.None, true){ }

		protected override void Input(ValueEventArgs e) { }

		public void PrintMethod(int value)
		{
			SendToDisplays(new IntValueEventArgs(value));
		}
	}
}
