/*
 * Tests a motor fader and its meters in tile test mode. The fader's range is set to 0 up to the
 * total meter segment count. Its position is read as a number of segments to light, filled across
 * the meter sections in order, and as a percentage sent to a separate read-only function. Input
 * handles fader moves and touch events, while LightMeters and ShowPercentage draw from the shared
 * state: segments lit, the touched flag and the stored percentage. UpdateSoakColour steps the
 * fader through fixed positions in soak mode, and OnTestModeChanged resets the state and prepares
 * the fader again for each mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.DeviceManagement
{
    using AssignerLib;
    using NetworkTypes;

    /// <summary>
    /// Object specifically for tile tests mode to drive the motor and send the correct data to the correct meters
    /// </summary>
    public class TestFaderAndMetersFunction : TileTestFunction
    {
        /// <summary>
        /// Output-only function for one meter section; it receives segment counts through
        /// SendToDisplays.
        /// </summary>
        protected class MeterTestFunction : AssignerFunction
        {
            public MeterTestFunction(string name,
                                     AssignerRegularity regularity,
                                     int regular,
                                     int index)
                : base(name,
                       regularity,
                       regular,
                       index,
                       DisplayAs.DisplayAsInt,
                       new IntValueEventArgs(0),
                       InputValidity.InputValidUnknown,
                       OutputValidity.OutputValidUnknown)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                // Nothing to do for input to a meter
                s_trace.TraceEvent(TraceEventType.Error, "MeterTestFunc.Input {0} got unexpected value {1}", Id.Name, e);
            }
        }
        
        
        /// <summary>
        /// Console-wide setting for how many soak updates pass between fader moves; its initial
        /// value is the current SoakMoveCount.
        /// </summary>
        protected class SoakModeFaderMoveCount : IntAssignerFunction
        {
            public SoakModeFaderMoveCount(string name,
                                          AssignerRegularity regularity,
                                          int regular,
                                          int index)
                : base(name,
                       regularity,
                       regular,
                       index,
                       DisplayAs.DisplayAsReal,
                       new IntValueEventArgs(SoakMoveCount),
                       int.MinValue,
                       int.MaxValue,
                       InputValidity.InputValidUnknown,
                       OutputValidity.OutputValidUnknown)
            {
            }

            /// <summary>
            /// Writes the new count to the shared static value and echoes it back to the displays.
            /// </summary>
            protected override void IntInput(IntValueEventArgs e)
            {
                SoakMoveCount = e.IntValue;
                SendToDisplays(new IntValueEventArgs(SoakMoveCount));
            }
        }
        
        // Positions in soak mode.
        private static readonly double[] s_positionArray = { 0.0, 0.5, 1.0, 1.0 / 3.0, 2.0 / 3.0 };
        private readonly Dictionary<string, MeterTestFunction> m_meterFunctions = new Dictionary<string, MeterTestFunction>();
        private readonly TestModeMeterCollection m_meterInformation;
        private readonly ReadonlyRealAssignerFunction m_percentageFunction;
        /// <summary>
        /// Never 0: an empty collection counts as one segment, so the percentage and the fader
        /// range stay defined.
        /// </summary>
        protected readonly int m_numTotalSegments;
        private readonly double m_prepareMultiplier;
        /// <summary>
        /// Segments currently lit across all sections together.
        /// </summary>
        protected int m_ledsOn;
        /// <summary>
        /// Last percentage stored; in whack-a-mole it can only go down.
        /// </summary>
        private double m_percentage;
        /// <summary>
        /// Soak updates counted since the last fader move.
        /// </summary>
        protected int m_soakCount;
        /// <summary>
        /// Index into s_positionArray of the current soak position.
        /// </summary>
        private int m_soakUpdateCounter;
        /// <summary>
        /// Whether the fader is touched; the meters and the percentage are shown only while this is
        /// true.
        /// </summary>
        protected bool m_touched;
        private readonly bool m_hasTouchSense;

        /// <summary>
        /// Shared by every fader under test; the console-wide SoakModeFaderMoveCount function can
        /// change it.
        /// </summary>
        private static int s_soakMoveCount = 60;

        public TestFaderAndMetersFunction(string name,
                                          AssignerRegularity regularity,
                                          int regular,
                                          int index,
                                          TestModeMeterCollection meterSections = null,
                                          bool hasTouchSense = true)
            : base(name,
                   regularity,
                   regular,
                   index,
                   DisplayAs.DisplayAsInt,
                   null)
        {
            // Assigned before the loop, because m_sectionInfo reads m_meterInformation.
            m_meterInformation = meterSections ?? new TestModeMeterCollection();
            m_hasTouchSense = hasTouchSense;
            foreach (var meterInfo in m_sectionInfo)
            {
                var newFunc = new MeterTestFunction($"{name}.{meterInfo.Name}",
                                                    regularity,
                                                    regular,
                                                    index);
                // Keyed by section name, so section names must be unique or Dictionary.Add throws.
                m_meterFunctions.Add(meterInfo.Name, newFunc);
            }
            m_numTotalSegments = m_meterInformation.TotalSegments;
            if (m_numTotalSegments == 0)
            {
                m_numTotalSegments = 1;
            }
            // Capped at 1.0: 50 segments give 0.5, and 10 segments give 1.0.
            m_prepareMultiplier = Math.Min(25.0 / m_numTotalSegments, 1.0);

            m_percentageFunction = new ReadonlyRealAssignerFunction(
                name + ".Percentage",
                regularity,
                regular,
                index,
                DisplayAs.DisplayAsPercent,
                0.0,
                0.0,
                100.0,
                new[] { "Test", "TestFaderPercent" },
                false);
        }

        /// <summary>
        /// Stored as an absolute value, so a negative setting counts as its magnitude.
        /// </summary>
        public static int SoakMoveCount
        {
            get => s_soakMoveCount;
            set => s_soakMoveCount = Math.Abs(value);
        }

        private IReadOnlyList<TestModeMeterCollection.MeterControlInfo> m_sectionInfo =>
            m_meterInformation.MeterControlInfos;

        protected override void Input(ValueEventArgs e)
        {
            // Soak and any other mode ignore input here; UpdateSoakColour moves the fader in soak
            // mode.
            if (TestMode != TileTestModeType.Interactive
                && TestMode != TileTestModeType.WhackAMole)
            {
                return;
            }

            if (e is RealValueEventArgs realE)
            {
                int newLedsOn = realE.RealValueAsInt;
                // For example, position 6 with 12 segments gives 50%.
                double percentage = 100.0 * realE.RealValue / m_numTotalSegments;

                switch (TestMode)
                {
                    case TileTestModeType.Interactive:
                        if (m_ledsOn != newLedsOn)
                        {
                            m_ledsOn = newLedsOn;
                            LightMeters();
                        }
                        // The fader itself shows white only above 99%, which means near the top of
                        // its travel.
                        SetBaseColour(percentage > 99 ? LedColourType.White : LedColourType.NotSet, true);
                        ShowPercentage(percentage);
                        break;

                    case TileTestModeType.WhackAMole:
                        // Whack-a-mole accepts only downward moves, so the meters and the
                        // percentage can only fall from full.
                        if (newLedsOn < m_ledsOn)
                        {
                            m_ledsOn = newLedsOn;
                            LightMeters();
                        }
                        if (percentage < m_percentage)
                        {
                            ShowPercentage(percentage);
                            // m_percentage was just set to the new value, so this detects the
                            // fader reaching 0 and marks the task done.
                            if (m_percentage == 0)
                            {
                                SetInputValidity(InputValidity.InputValid, true);
                                SetOutputValidity(OutputValidity.OutputValid, true);
                                m_percentageFunction.SetBaseColour(LedColourType.NotSet, true);
                            }
                        }
                        break;
                }

                SendToDisplays(realE);
            }
            else if (e is SwitchValueEventArgs switchE)
            {
                if (TestMode == TileTestModeType.Interactive)
                {
                    // Any switch event other than a press, such as a release, clears the touch;
                    // outside interactive mode the flag keeps the value OnTestModeChanged gave it.
                    m_touched = switchE.SwitchValue == SwitchEventType.Press;
                }

                LightMeters();
                ShowPercentage();
            }
        }

        protected void LightMeters()
        {
            switch (TestMode)
            {
                case TileTestModeType.Interactive:
                case TileTestModeType.WhackAMole:
                    if (m_touched)
                    {
                        // Fills the sections in order: each section gets the remaining count
                        // clamped to 0 through its size, and then its size is subtracted. With
                        // sections of 8 and 4 and 10 segments lit, the outputs are 8 then 2; with
                        // 5 lit, they are 5 then 0.
                        int num = m_ledsOn;
                        foreach (var section in m_sectionInfo)
                        {
                            IntValueEventArgs output;
                            if (num >= section.NumSegments)
                            {
                                output = new IntValueEventArgs(section.NumSegments);
                            }
                            else if (num <= 0)
                            {
                                output = new IntValueEventArgs(0);
                            }
                            else
                            {
                                output = new IntValueEventArgs(num);
                            }
                            m_meterFunctions[section.Name].SendToDisplays(output);
                            num -= section.NumSegments;
                        }
                    }
                    else
                    {
                        foreach (var section in m_sectionInfo)
                        {
                            var output = new IntValueEventArgs(0);
                            m_meterFunctions[section.Name].SendToDisplays(output);
                        }
                    }
                    break;

                case TileTestModeType.Soak:
                    // In soak mode the meters are blank at the full-travel position and fully lit
                    // at every other position.
                    if (s_positionArray[m_soakUpdateCounter] == 1.0)
                    {
                        foreach (var section in m_sectionInfo)
                        {
                            var output = new IntValueEventArgs(0);
                            m_meterFunctions[section.Name].SendToDisplays(output);
                        }
                    }
                    else
                    {
                        foreach (var section in m_sectionInfo)
                        {
                            var output = new IntValueEventArgs(section.NumSegments);
                            m_meterFunctions[section.Name].SendToDisplays(output);
                        }
                    }
                    break;
            }
        }

        private void ShowPercentage(double? percentage = null)
        {
            if (percentage != null)
            {
                m_percentage = percentage.Value;
            }
            // While untouched, the percentage reads 0, but the stored value is kept for the next
            // touch.
            m_percentageFunction.SendValue(m_touched ? m_percentage : 0);
            m_percentageFunction.SetBaseColour(m_touched ? LedColourType.White : LedColourType.NotSet, true);
        }

        protected override void CollatePrepareData()
        {
            PrepareData ??= new RealPrepareEventArgs();

            var prepareArgs = PrepareData as RealPrepareEventArgs;
            prepareArgs.TravelMin = prepareArgs.ScaledMin = 0.0;
            // Fader travel runs from 0 to the segment count, so a position maps directly to the
            // number of segments lit.
            prepareArgs.TravelMax = prepareArgs.ScaledMax = m_numTotalSegments;
            prepareArgs.TravelMultiplier = m_prepareMultiplier;

            base.CollatePrepareData();
        }

        internal override void OnTestModeChanged()
        {
            // Each mode change starts with every part white.
            ReduceOutputValidity(LedColourType.White);
            SetInputValidity(InputValidity.InputValidUnknown, true);
            SetOutputValidity(OutputValidity.OutputValidUnknown, true);
            if (TestMode == TileTestModeType.Interactive)
            {
                SetBaseColour(LedColourType.NotSet, true);
            }
            switch (TestMode)
            {
                case TileTestModeType.Interactive:
                case TileTestModeType.Soak:
                    m_ledsOn = 0;
                    m_soakCount = 0;
                    m_soakUpdateCounter = 0;
                    // Only interactive mode with touch sense waits for a touch; soak mode, and
                    // hardware without touch sense, show the meters at once.
                    m_touched = m_hasTouchSense ? !(TestMode == TileTestModeType.Interactive) : true;
                    LightMeters();
                    PrepareAgain();
                    // Starts the fader at the bottom, which matches soak position 0 at 0.0.
                    SendToDisplays(new RealValueEventArgs(0));
                    break;

                case TileTestModeType.WhackAMole:
                    // Whack-a-mole starts at full, so the tester has to pull the fader down to 0.
                    m_ledsOn = m_numTotalSegments;
                    m_touched = true;
                    LightMeters();
                    PrepareAgain();
                    SendToDisplays(new RealValueEventArgs(m_numTotalSegments));
                    break;
            }

            switch (TestMode)
            {
                case TileTestModeType.Interactive:
                    ShowPercentage(0);
                    break;

                case TileTestModeType.Soak:
                case TileTestModeType.WhackAMole:
                    // Soak and whack-a-mole start by showing 100%.
                    ShowPercentage(100.0);
                    break;
            }
        }

        /// <summary>
        /// Creates the console-wide SoakModeFaderMoveCount function; the instance is not kept here.
        /// </summary>
        public static void CreateSoakModeFaderMoveCountFunction()
        {
            new SoakModeFaderMoveCount("SoakModeFaderMoveCount",
                                       AssignerRegularity.PerConsole,
                                       0,
                                       0);
        }

        public override void UpdateSoakColour(LedColourType colour)
        {
            // After every SoakMoveCount calls, the fader moves to the next of the five positions;
            // with 12 segments it cycles through 0, 6, 12, 4 and 8. A count of 0 moves it on every
            // call.
            m_soakCount++;
            if (m_soakCount >= SoakMoveCount)
            {
                m_soakUpdateCounter = (m_soakUpdateCounter + 1) % s_positionArray.Length;
                SendToDisplays(new RealValueEventArgs(m_numTotalSegments * s_positionArray[m_soakUpdateCounter]));
                LightMeters();
                m_soakCount = 0;
            }
            ReduceOutputValidity(colour);
        }

        /// <summary>
        /// Applies one colour to the fader, every meter and the percentage function together.
        /// </summary>
        private void ReduceOutputValidity(LedColourType colour)
        {
            SetBaseColour(colour, true);
            foreach (var meterFunc in m_meterFunctions.Values)
            {
                meterFunc.SetBaseColour(colour, true);
            }
            m_percentageFunction.SetBaseColour(colour, true);
        }
    }
}
