/*
 * Declares an assigner function named by the resource key plus "DspHwVariant", seeded with an
 * Unknown hardware-variant value; its input handler does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal class AssemblyList : AssignerFunction
	{
		public AssemblyList(string resourceKey)
			: base(resourceKey + "DspHwVariant", AssignerRegularity.Unrestricted, 0, 0, DisplayAs.AllignedText, childColor, InputValidity.FirmwareR2File, OutputValidity.None, DisplayUnits.None, LedColourType.Static, true)
		{
		}

		/// <summary>
		/// Static, so every instance shares this initial value.
		/// </summary>
		private static readonly EnumValueEventArgs<DspHardwareVariant> childColor = new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.Unknown);

		protected override void Input(ValueEventArgs e) { }
	}
}
