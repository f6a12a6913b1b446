/*
 * Extends a push-switch test with child TestPushSwitchFunction LEDs named name.LED1 to name.LEDn.
 * In Normal mode each press lights the next LED in turn. In System mode each press turns the next
 * LED off. TestMode and SelectAssistant are forwarded to every child.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
	public class TestPushSwitchFunctionWithExtraLeds : TestPushSwitchFunction
	{
		private readonly int _extraLedCount;
		private int _ledSelected;

		private readonly List<TestPushSwitchFunction> _extraLeds = new List<TestPushSwitchFunction>();

		public TestPushSwitchFunctionWithExtraLeds(string name, AssignerRegularity regularity, int regular, int index, int numExtraLeds)
			: base(name, regularity, regular, index)
		{
			// Below 1, the count stays 0 and no children are made, so presses cycle over this
			// function's own LED only.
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
		/// Receives input and handles accordingly.
		/// </summary>
		/// <param name="e"></param>
		protected override void Input(ValueEventArgs e)
		{
			if(!(e is SwitchValueEventArgs switchArgs))
				return;

			if(switchArgs.SwitchValue == SwitchEventType.Closed)
			{
				switch(TestMode)
				{
					case TileTestModeType.Normal:
						// With 2 extra LEDs, presses 1 and 2 light LED1 then LED2 alone, press 3
						// lights the own LED, and press 4 turns everything off.
						if(_ledSelected < _extraLedCount)
						{
							SaveView(false);
							for(var i = 0; i < _extraLeds.Count; i++)
								_extraLeds[i].SaveView(_ledSelected == i);
						}
						else
						{
							SaveView(_ledSelected == _extraLedCount);
							foreach(var xf in _extraLeds)
								xf.SaveView(false);
						}
						break;
					case TileTestModeType.System:
						// In system mode each press turns the next LED off.
						if(_ledSelected < _extraLedCount)
							_extraLeds[_ledSelected].SaveView(false);
						else if(_ledSelected == _extraLedCount)
							SaveView(false);
						break;
				}
				_ledSelected++;
				// The selection wraps after extraLedCount + 2 presses, so the off step is part of
				// the cycle.
				if(_ledSelected > _extraLedCount + 1) _ledSelected = 0;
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
