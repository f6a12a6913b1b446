/*
 * Tests a fader together with its meters. Real fader values set m_ledsOn, the count of lit
 * segments. LightMeters spreads that count over the meter sections in order, and each section has
 * a child MeterTestFunction keyed by its name. SelectAssistant resets the state for the current
 * TestMode, so the mode must be set first. In soak mode, UpdateSoakColour counts its calls and
 * flips every segment on or off once per period. The static SoakMoveCount sets that period and is
 * shared by all instances.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles.Utils;

namespace PRIRORA.USBTiles
{
	public class TestFaderAndMetersFunction : TileTestFunction
	{
		/// <summary>
		/// Each section gets one of these as its display target. Values reach it through
		/// SendToDisplays from the parent, and its own Input only writes to the console.
		/// </summary>
		protected class MeterTestFunction : AssignerFunction
		{
			public MeterTestFunction(string name, AssignerRegularity regularity, int regular, int index)
				:
				base(name, regularity, regular, index, DisplayAs.Meter, new IntValueEventArgs(0), InputValidity.Inactive, OutputValidity.Caution, DisplayUnits.Units, LedColourType.None, true)
			{
			}

			protected override void Input(ValueEventArgs e)
			{
				Console.WriteLine("MeterTestFunc {0} {1}", Id.Name, e);
			}
		}

		protected class SoakModeFaderMoveCount : IntAssignerFunction
		{
			public SoakModeFaderMoveCount(string name, AssignerRegularity regularity, int regular, int index)
				: base(name, regularity, regular, index, DisplayAs.Int, new IntValueEventArgs(SoakMoveCount), Int32.MinValue, Int32.MaxValue, InputValidity.Inactive, OutputValidity.Caution)
			{
			}

			/// <summary>
			/// Stores the input and echoes the stored value back. Because the setter takes the
			/// absolute value, an input of -30 is shown as 30.
			/// </summary>
			protected override void IntInput(IntValueEventArgs e)
			{
				SoakMoveCount = e.IntValue;
				SendToDisplays(new IntValueEventArgs(SoakMoveCount));
			}
		}

		/// <summary>
		/// Static, so one count of 60 applies to every fader test until it is changed.
		/// </summary>
		private static int _soakMoveCount = 60;

		public static int SoakMoveCount
		{
			get { return _soakMoveCount; }
			// Negative values are stored as positive. Int32.MinValue has no positive int, so
			// Math.Abs throws OverflowException for it.
			set { _soakMoveCount = Math.Abs(value); }
		}

		private readonly TileStripMeterSectionsInfo _sections;
		private readonly Dictionary<string, MeterTestFunction> _testMeters = new Dictionary<string, MeterTestFunction>();

		protected readonly int m_numTotalSegments;
		protected int m_ledsOn = 0;
		protected int m_soakCount = 0;
		protected bool m_soakToggle;
		protected bool m_touched;

		public TestFaderAndMetersFunction(string name, AssignerRegularity regularity, int regular, int index, TileStripMeterSectionsInfo sections)
			: base(name, regularity, regular, index, DisplayAs.Real, null)
		{
			_sections = sections;
			foreach(var section in sections)
			{
				var tm = new MeterTestFunction(name + "." + section.Name, regularity, regular, index);
				_testMeters.Add(section.Name, tm);
			}
			// The sum of all section segment counts. It is both the top of the prepared range and
			// the starting lit count in System mode.
			m_numTotalSegments = sections.TotalSegments;
		}

		/// <summary>
		/// Receives input.
		/// </summary>
		/// <param name="e"></param>
		protected override void Input(ValueEventArgs e)
		{
			// Soak mode and any other mode ignore fader and switch input entirely.
			if(TestMode != TileTestModeType.Normal
			   && TestMode != TileTestModeType.System)
				return;

			if(!(e is RealValueEventArgs real))
			{
				// Switch values set the touch state.
				if(!(e is SwitchValueEventArgs switchArgs))
					return;
				// Only Normal mode follows the touch switch. In System mode m_touched stays true
				// from SelectAssistant, so the switch only triggers a redraw.
				if(TestMode == TileTestModeType.Normal)
					m_touched = switchArgs.SwitchValue == SwitchEventType.Closed;
				LightMeters();
				return;
			}
			var value = real.RealValueAsInt;

			switch(TestMode)
			{
				case TileTestModeType.Normal:
					if(m_ledsOn != value)
					{
						m_ledsOn = value;
						LightMeters();
						// Output shows Caution once every segment is lit and Used below that.
						SetOutputValidity(m_ledsOn == m_numTotalSegments ? OutputValidity.Caution : OutputValidity.Used);
					}
					break;
				case TileTestModeType.System:
					// System mode accepts only falling values. With 20 segments, a value of 15
					// lights 15, and a later 18 is ignored. Reaching 0 marks both input and output
					// as Used.
					if(value < m_ledsOn)
					{
						// running INSIDE from edge 
						m_ledsOn = value;
						LightMeters();
						if(m_ledsOn == 0)
						{
							SetInputValidity(InputValidity.Used);
							SetOutputValidity(OutputValidity.Used);
						}
					}
					break;
			}

			// Every real value is passed on in both modes, even when the lit count did not change.
			SendToDisplays(real);
		}

		/// <summary>
		/// Sets meter display as determined by mode.
		/// </summary>
		protected void LightMeters()
		{
			switch(TestMode)
			{
				case TileTestModeType.Normal:
				case TileTestModeType.System:
					if(m_touched)
					{
						// The count fills each section before the next. With sections of 8 and 12
						// segments, 10 lit gives 8 then 2, and 5 lit gives 5 then 0.
						int lightCount = m_ledsOn;
						foreach(var section in _sections)
						{
							IntValueEventArgs inputArgs;
							if(lightCount >= section.SegmentCount)
								inputArgs = new IntValueEventArgs(section.SegmentCount);
							else if(lightCount <= 0)
								inputArgs = new IntValueEventArgs(0);
							else
								inputArgs = new IntValueEventArgs(lightCount);
							_testMeters[section.Name].SendToDisplays(inputArgs);
							lightCount -= section.SegmentCount;
						}
					}
					else
					{
						foreach(var section in _sections)
						{
							var inputArgs = new IntValueEventArgs(0);
							_testMeters[section.Name].SendToDisplays(inputArgs);
						}
					}
					break;
				case TileTestModeType.Soak:
					// When m_soakToggle is true every meter shows 0, even though UpdateSoakColour
					// has set m_ledsOn to the full total.
					if(m_soakToggle)
					{
						foreach(var section in _sections)
						{
							var inputArgs = new IntValueEventArgs(0);
							_testMeters[section.Name].SendToDisplays(inputArgs);
						}
					}
					else
					{
						foreach(var section in _sections)
						{
							var inputArgs = new IntValueEventArgs(section.SegmentCount);
							_testMeters[section.Name].SendToDisplays(inputArgs);
						}
					}
					break;
			}
		}

		protected override void CollatePrepareData()
		{
			if(PrepareData == null)
				PrepareData = new RealPrepareEventArgs();

			var realPrepareData = PrepareData as RealPrepareEventArgs;
			// The prepared range runs from 0 to the total segment count, which matches the lit
			// counts Input expects.
			realPrepareData.TravelMin = realPrepareData.ScaledMin = 0;
			realPrepareData.TravelMax = realPrepareData.ScaledMax = m_numTotalSegments;

			base.CollatePrepareData();
		}

		internal override void SelectAssistant()
		{
			ConnectAssembly(LedColourType.White);

			// There are no inputs
			SetInputValidity(InputValidity.Inactive);
			// Output starts as Used only in Normal mode; System and Soak start at Caution.
			SetOutputValidity(TestMode == TileTestModeType.Normal ? OutputValidity.Used : OutputValidity.Caution);

			switch(TestMode)
			{
				case TileTestModeType.Normal:
				case TileTestModeType.Soak:
					// Start with all off, and then are added with touch.
					m_ledsOn = 0;

					// Reset soak counters and flag.
					m_soakCount = 0;
					m_soakToggle = false;
					// In Normal mode the meters stay dark until the fader is touched. Soak mode
					// treats the fader as always touched.
					m_touched = TestMode != TileTestModeType.Normal;
					LightMeters();

					// Force preparation to set its maximum.
					PrepareAgain();

					// We send the current_value which is 0;
					SendToDisplays(new RealValueEventArgs(0));
					break;
				case TileTestModeType.System:
					// Start with all on, and then reduce.
					m_ledsOn = m_numTotalSegments;
					m_touched = true;
					LightMeters();

					// Force preparation to set its maximum.
					PrepareAgain();

					// We send the current_value which is total_lit;
					SendToDisplays(new RealValueEventArgs(m_numTotalSegments));
					break;
			}
		}

		/// <summary>
		/// Create soak mode fader move countdown reset value.
		/// </summary>
		public static void CreateSoakModeFaderMoveCountFunction()
		{
			new SoakModeFaderMoveCount("SoakModeFaderMoveCount", AssignerRegularity.HandlerIndividual, 0, 0);
		}

		public override void UpdateSoakColour(LedColourType colour)
		{
			// Every call counts, and the flip happens on reaching SoakMoveCount. With 60, the 60th
			// call flips. With 0 or 1, every call flips.
			m_soakCount++;
			if(m_soakCount >= SoakMoveCount)
			{
				m_soakToggle = !m_soakToggle;
				m_ledsOn = m_soakToggle ? m_numTotalSegments : 0;
				SendToDisplays(new RealValueEventArgs(m_ledsOn));
				LightMeters();
				m_soakCount = 0;
			}
			// The colour goes to this function and to every meter on each call, not only on a
			// flip.
			ConnectAssembly(colour);
		}

		private void ConnectAssembly(LedColourType colour)
		{
			SetBaseColour(colour);
			foreach(var m in _testMeters.Values)
			{
				m.SetBaseColour(colour);
			}
		}
	}
}
