/*
 * Assigner function named from the prefix plus "DspHwVariant" that shows a hardware type, starting
 * at Unknown; its Input is empty, so values sent to it change nothing here.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	class QueueProvider : AssignerFunction
	{
		private static readonly EnumValueEventArgs<DspHardwareVariant> defaultValue = new EnumValueEventArgs<DspHardwareVariant>( DspHardwareVariant.Unknown );

		public QueueProvider( string prefix )
			: base( prefix + "DspHwVariant", AssignerRegularity.Any, 0, 0, DisplayAs.HardwareType, defaultValue,
					InputValidity.Optional, OutputValidity.Valid )
		{
		}

		protected override void Input( ValueEventArgs e )
		{
		}
	}
}
