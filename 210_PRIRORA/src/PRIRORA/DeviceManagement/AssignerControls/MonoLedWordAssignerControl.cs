using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.AssignerControls
{
	/// <summary>
	/// For driving UV meter with a single value, e.g. for a tieline level
	/// </summary>
	public class MonoLedWordAssignerControl : AssignerControl  
	{
		private readonly MonoLedWord monoLedWord;

		public MonoLedWordAssignerControl(string name, AssignerRegularity regularity, int regular, int index, MonoLedWord monoLedWord)
			: base(name, regularity, regular, index)
		{
			this.monoLedWord = monoLedWord;
		}

		/// <summary>
		/// Nothing is reset on prepare; the LED word keeps its last value.
		/// </summary>
		public override void Prepare(PrepareEventArgs e)
		{
		}

		public override void Display(ValueEventArgs e)
		{
			// Only integer values can drive the LED word; any other value type is ignored and the
			// display is left unchanged.
			if (!(e is IntValueEventArgs intEvent))
			{
				return;
			}

			// The cast to ushort keeps only the low 16 bits, so for example 65537 shows as 1.
			monoLedWord.Word = (ushort)intEvent.IntValue;

		}
	}
}
