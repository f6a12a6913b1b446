using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
	/// <summary>
	/// Module tile test mode function.
	/// Test an encoder on the tile.
	/// It has a flag LED.
	/// </summary>
	public class TestEncoderAndFlagFunction : TileTestFunction
	{
		private static readonly LedColourType[] LedColours = {LedColourType.Red, LedColourType.Green, LedColourType.Blue};
		private static readonly string[] NamesCache = {"TstE", "Test Enc", "Test Encoder"};

		private static readonly double LowestLimit = 0.0;
		/// <summary>
		/// The top just under the colour count keeps the truncated value in 0 to 2, a valid index
		/// into LedColours; 2.99 truncates to 2.
		/// </summary>
		private static readonly double HighestLimit = LedColours.Length - 0.01;

		/// <summary>
		/// Shared static instance, so every encoder test function starts from the same value
		/// object.
		/// </summary>
		private static readonly RealValueEventArgs NormalisedValue = new RealValueEventArgs(LowestLimit);

		private int _currentLedSelection;
		private bool _dataImportOkay;
		protected bool m_pressed;
		protected bool m_on;

		private readonly EventSwitchAssignerFunction _scaleChangedSwitch;

		public TestEncoderAndFlagFunction(string name, AssignerRegularity regularity, int regular, int index)
			: base(name, regularity, regular, index, DisplayAs.Real, NormalisedValue)
		{
			// The touch switch is kept alive only by its registration; its callback is the private
			// Input overload.
			new EventSwitchAssignerFunction(name + ".Touch", regularity, regular, index, NamesCache, Input, LedStatus.Normal);
			_scaleChangedSwitch = new EventSwitchAssignerFunction(name + ".Switch", regularity, regular, index, NamesCache, HandleSwitchEvent, LedStatus.Normal);
		}

		internal override void SelectAssistant()
		{
			switch(TestMode)
			{
				case TileTestModeType.Normal:
					m_on = false;
					break;
				case TileTestModeType.System:
					m_on = true;
					break;
			}
			ApplyWhiteOrOff(m_on);
			_currentLedSelection = 0;
		}

		/// <summary>
		/// Handles an input event. Sets the output.
		/// </summary>
		/// <param name="e"></param>
		protected override void Input(ValueEventArgs e)
		{
			if(e is RealValueEventArgs real)
			{
				Display(real);
				SendToDisplays(real);
			}
		}

		private void Display(RealValueEventArgs input)
		{
			if(TestMode != TileTestModeType.Normal)
				return;

			// Truncation, not rounding, so 1.7 selects Green.
			var selection = (int) input.RealValue;
			if(selection == _currentLedSelection)
				return; // No change.

			_currentLedSelection = selection;
			// The colour is shown only while the encoder is touched and its switch is not held, so
			// a press keeps showing white or off.
			if(_dataImportOkay && !m_pressed)
				BatchBuildSymbol();
		}
		
		/// <summary>
		/// Handles an input event. Sets the boolean.
		/// </summary>
		/// <param name="function"></param>
		/// <param name="e"></param>
		private void Input(EventSwitchAssignerFunction function, SwitchValueEventArgs e)
		{
			if(TestMode != TileTestModeType.Normal)
				return;

			switch(e.SwitchValue)
			{
				case SwitchEventType.Closed:
					_dataImportOkay = true;
					BatchBuildSymbol();
					break;
				case SwitchEventType.Opened:
					_dataImportOkay = false;
					// Releasing the touch restores the white or off state chosen by the switch.
					ApplyWhiteOrOff(m_on);
					break;
			}
		}

		/// <summary>
		/// Handles an switch event.
		/// </summary>
		/// <param name="function"></param>
		/// <param name="args"></param>
		protected virtual void HandleSwitchEvent(EventSwitchAssignerFunction function, SwitchValueEventArgs args)
		{
			switch(args.SwitchValue)
			{
				case SwitchEventType.Closed:
					m_pressed = true;
					switch(TestMode)
					{
						case TileTestModeType.Normal:
							// Toggle the LED white or off.
							m_on = !m_on;
							ApplyWhiteOrOff(m_on);
							break;
						case TileTestModeType.System:
							// Turn off once pressed.
							ApplyOff();
							break;
					}
					break;
				case SwitchEventType.Opened:
					m_pressed = false;
					break;
			}
		}

		/// <summary>
		/// Display either white or off.
		/// </summary>
		/// <param name="white"></param>
		protected void ApplyWhiteOrOff(bool white)
		{
			SetColour(white ? LedColourType.White : LedColourType.Black);
		}

		/// <summary>
		/// Display off.
		/// </summary>
		protected void ApplyOff()
		{
			SetColour(LedColourType.Black);
		}

		/// <summary>
		/// Display the currently selected colour.
		/// </summary>
		private void BatchBuildSymbol()
		{
			SetColour(LedColours[_currentLedSelection]);
		}

		/// <summary>
		/// Change flag and LEDS to new colour.
		/// </summary>
		/// <param name="colour"></param>
		private void SetColour(LedColourType colour)
		{
			// Lit colours are sent at low status and black at normal status.
			var status = colour == LedColourType.Black ? LedStatus.Normal : LedStatus.Low;
			_scaleChangedSwitch.SendToDisplays(LedValueEventArgs.Create(status, colour));
			// The flag LED and the base LED always get the same colour.
			SetBaseColour(colour);
		}

		protected override void CollatePrepareData()
		{
			if(PrepareData == null)
				PrepareData = new RealPrepareEventArgs();
			var re = PrepareData as RealPrepareEventArgs;
			PriroraAssert.Assert(re != null, "TestEncoderAndFlagFunction prepare data is null.");
			// Travel and scaled ranges match, so encoder values arrive unscaled as colour
			// positions.
			re.TravelMin = re.ScaledMin = LowestLimit;
			re.TravelMax = re.ScaledMax = HighestLimit;
			base.CollatePrepareData();
		}

		/// <summary>
		/// Set soak colour for all.
		/// </summary>
		/// <param name="colour"></param>
		public override void UpdateSoakColour(LedColourType colour)
		{
			SetColour(colour);
		}
	}
}
