/*
 * Maps an input to a DSP output slot: IO start slot plus the connected slot index when connected,
 * silence otherwise.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
	internal sealed class BookmarkConverter : CoreInput
	{
		internal BookmarkConverter(int index)
			: base(index)
		{
		}

		public override int OutputSlot
		{
			get
			{
				if (base.IsConnected)
				{
					return FixedRoutes.IO_START_SLOT + base.ConnectedSlotIndex;
				}
				return DefaultOutputSlot;
			}
		}

		public override int DefaultOutputSlot => FixedRoutes.SILENCE;
	}
}
