/*
 * Base for tile test functions that show LED states: the constructor fixes normal validity,
 * LED-state units and an off default colour, and setting TestMode stores the mode and then calls
 * the subclass's SelectAssistant. UpdateSoakColour sends an on state in the given colour to the
 * function's displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles.Utils;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
	public abstract class TileTestFunction : AssignerFunction
	{
		protected TileTestFunction(string name, AssignerRegularity regularity, int regular, int index,
			DisplayAs displayAs, ValueEventArgs initialValue = null) : base(name, regularity, regular, index, displayAs,
			initialValue, InputValidity.Normal, OutputValidity.Normal, DisplayUnits.LedState, LedColourType.DefaultOff, true)
		{
		}

		protected static readonly ValueEventArgs LedArgsOn =
			LedValueEventArgs.Create(LedStatus.On, LedColourType.DefaultOn, LedColourType.DefaultOff);

		protected static readonly ValueEventArgs LedArgsOff = LedValueEventArgs.Off;

		private TileTestModeType _tileTestMode;

		internal abstract void SelectAssistant();

		public virtual TileTestModeType TestMode
		{
			get { return _tileTestMode; }
			set
			{
				_tileTestMode = value;
				// Runs after the field is stored, so SelectAssistant sees the new mode.
				SelectAssistant();
			}
		}

		public virtual void UpdateSoakColour(LedColourType colour)
		{
			SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour, LedColourType.DefaultOff));
		}
	}
}
