/*
 * Assigner function named from the given prefix plus "DspHwVariant", whose default value is the
 * Normal hardware variant; Input discards every incoming value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	/// <summary>
	/// Assigner function for the DSP hardware variant.
	/// </summary>
	internal class DspHwVariant : AssignerFunction
	{
		private static readonly EnumValueEventArgs<DspHardwareVariant> defaultValue = new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.Normal);

		public DspHwVariant(string namePrefix)
			: base(namePrefix + "DspHwVariant", AssignerRegularity.OnNewValue, 0, 0,
			DisplayAs.Literal, defaultValue, InputValidity.EnumType, OutputValidity.LoadDataType, DisplayUnits.None, LedColourType.None,
			true)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
			//Ignore
		}
	}
}
