using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
	/// <summary>
	/// Module tile test mode function.
	/// Test an encoder on the tile.
	/// It has a flag LED and a number of extra single-colour LEDs.
	/// </summary>
	public class TestEncoderAndFlagFunctionWithExtraLeds : TestEncoderAndFlagFunction
	{
		/// <summary>
		/// Stays 0 when fewer than one extra LED is asked for, so the press cycle then covers only
		/// the flag LED and the off step.
		/// </summary>
		private readonly int _extraLedCount;
		private int _ledSelected;

		private readonly List<TestPushSwitchFunction> _extraLeds = new List<TestPushSwitchFunction>();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">Function name.</param>
		/// <param name="regularity">Function regularity.</param>
		/// <param name="regular">Regular.</param>
		/// <param name="index">Index.</param>
		/// <param name="numExtraLeds">Number of extra LEDs.</param>
		public TestEncoderAndFlagFunctionWithExtraLeds(string name, AssignerRegularity regularity, int regular, int index, int numExtraLeds)
			: base(name, regularity, regular, index)
		{
			if(numExtraLeds < 1)
				return;
			_extraLedCount = numExtraLeds;
			for(var i = 1; i <= numExtraLeds; i++)
			{
				_extraLeds.Add(new TestPushSwitchFunction(name + ".LED" + i, regularity, regular, index));
			}
		}

		/// <summary>
		/// Sets our mode, and the all corresponding child function modes.
		/// </summary>
		public override TileTestModeType TestMode
		{
			get => base.TestMode;
			set
			{
				base.TestMode = value;
				foreach(var xf in _extraLeds)
					xf.TestMode = value;
			}
		}

		internal override void SelectAssistant()
		{
			_ledSelected = 0;
			base.SelectAssistant();
			foreach(var xf in _extraLeds)
				xf.SelectAssistant();
		}

		/// <summary>
		/// Handles an switch event. Cycles through each LED adding white or off and setting the child
		/// functions accordingly.
		/// </summary>
		/// <param name="function"></param>
		/// <param name="args"></param>
		protected override void HandleSwitchEvent(EventSwitchAssignerFunction function, SwitchValueEventArgs args)
		{
			switch(args.SwitchValue)
			{
				case SwitchEventType.Closed:
					m_pressed = true;
					switch(TestMode)
					{
						case TileTestModeType.Normal:
							// The flag is on only at the step just past the last extra LED; with 2
							// extras, presses light LED1, LED2, the flag, then all off.
							m_on = _ledSelected == _extraLedCount;
							// While an extra LED is selected, the flag is off and only that extra
							// LED is lit.
							if(_ledSelected < _extraLedCount)
							{
								ApplyOff();
								for(var i = 0; i < _extraLeds.Count; i++)
									_extraLeds[i].SaveView(_ledSelected == i);
							}
							else
							{
								ApplyWhiteOrOff(_ledSelected == _extraLedCount);
								foreach(var xf in _extraLeds)
									xf.SaveView(false);
							}
							break;
						case TileTestModeType.System:
							// In system mode each press turns the next LED off.
							if(_ledSelected < _extraLedCount)
								_extraLeds[_ledSelected].SaveView(false);
							else if(_ledSelected == _extraLedCount)
								ApplyOff();
							break;
					}
					_ledSelected++;
					// The cycle has extra count plus 2 steps (each LED, the flag, then all off)
					// before wrapping to 0.
					if(_ledSelected > _extraLedCount + 1) _ledSelected = 0;
					break;
				case SwitchEventType.Opened:
					m_pressed = false;
					break;
			}
		}

		public override void UpdateSoakColour(LedColourType colour)
		{
			base.UpdateSoakColour(colour);
			foreach(var xf in _extraLeds)
			{
				xf.UpdateSoakColour(colour);
			}
		}
	}
}
