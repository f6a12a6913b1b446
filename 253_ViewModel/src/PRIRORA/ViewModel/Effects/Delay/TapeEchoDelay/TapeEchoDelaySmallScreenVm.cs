/*
 * Builds the view model behind a compact tape echo delay screen. The constructor creates twelve
 * child controls and registers them through AddChildren. LoadInScope then binds them to an
 * assigner scope in two ways. The eight real-valued parameters are each loaded with a pair of
 * names, ending in Bar and Display, and then get this instance's units-styling flag. The four
 * tempo controls are built together in one BuildAssignerControls call, each keyed by its name.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.RalneRen;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils;

namespace PRIRORA.ViewModel.Effects.Delay.TapeEchoDelay
{
    public class TapeEchoDelaySmallScreenVm : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// The optional flag defaults to true. It has no effect until LoadInScope copies it onto
        /// each parameter's DisplayString.
        /// </summary>
        public TapeEchoDelaySmallScreenVm(bool valueAndUnitsTextStyledTogether = true)
        {
            ValueAndUnitsTextStyledTogether = valueAndUnitsTextStyledTogether;

            // Each child is assigned to its property inside the AddChildren argument list. So the
            // property and the registered child are the same instance, and that instance is later
            // used as the dictionary key in LoadInScope.
            AddChildren(Bpm = new BPMViewModel(),
                        NoteValue = new EnumValueAssignerControlViewModel(),
                        TempoLink = new LedSwitchAssignerControlViewModel(),
                        DelayTimeTempo = new TempoButtonViewModel(),
                        Mix = new DisplayStringAndRealValueViewModel(),
                        Time = new DisplayStringAndRealValueViewModel(),
                        Repeats = new DisplayStringAndRealValueViewModel(),
                        WowAndFlutter = new DisplayStringAndRealValueViewModel(),
                        Drive = new DisplayStringAndRealValueViewModel(),
                        Bass = new DisplayStringAndRealValueViewModel(),
                        Treble = new DisplayStringAndRealValueViewModel(),
                        OutputGain = new DisplayStringAndRealValueViewModel());
        }


        /// <summary>
        /// Only the constructor sets this, so it stays fixed for the life of the instance.
        /// LoadInScope reads it once per call.
        /// </summary>
        bool ValueAndUnitsTextStyledTogether { get; set; }

        #region TapeEchoDelaySmallScreenVm

        /// <summary>
        /// A fixed relative image path with backslash separators, the same for every instance.
        /// </summary>
        public string TapeEchoDelayImage { get { return "Delay\\TapeEcho\\TapEch-5_7.png"; } }

        public BPMViewModel Bpm { get; private set; }

        public EnumValueAssignerControlViewModel NoteValue { get; private set; }

        public LedSwitchAssignerControlViewModel TempoLink { get; private set; }

        public TempoButtonViewModel DelayTimeTempo { get; private set; }

        public DisplayStringAndRealValueViewModel Mix { get; private set; }

        public DisplayStringAndRealValueViewModel Time { get; private set; }

        public DisplayStringAndRealValueViewModel Repeats { get; private set; }

        public DisplayStringAndRealValueViewModel WowAndFlutter { get; private set; }

        public DisplayStringAndRealValueViewModel Drive { get; private set; }

        public DisplayStringAndRealValueViewModel Bass { get; private set; }

        public DisplayStringAndRealValueViewModel Treble { get; private set; }

        public DisplayStringAndRealValueViewModel OutputGain { get; private set; }

        /// <summary>
        /// Runs in three steps: load the eight bar/display parameters, apply the units flag to
        /// their display strings, then build the tempo controls.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            Mix.LoadInScope(assignerScope, "MixBar", "MixDisplay");
            Time.LoadInScope(assignerScope, "TimeBar", "TimeDisplay");
            Repeats.LoadInScope(assignerScope, "RepeatsBar", "RepeatsDisplay");
            WowAndFlutter.LoadInScope(assignerScope, "WowAndFlutterBar", "WowAndFlutterDisplay");
            Drive.LoadInScope(assignerScope, "DriveBar", "DriveDisplay");
            Bass.LoadInScope(assignerScope, "BassBar", "BassDisplay");
            Treble.LoadInScope(assignerScope, "TrebleBar", "TrebleDisplay");
            OutputGain.LoadInScope(assignerScope, "OutputGainBar", "OutputGainDisplay");

            // The flag is set only after every parameter above has been loaded in scope, on each
            // one's DisplayString. With the default constructor argument, all eight get true.
            Mix.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;
            Time.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;
            Repeats.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;
            WowAndFlutter.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;
            Drive.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;
            Bass.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;
            Treble.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;
            OutputGain.DisplayString.InputTextIncludesUnits = ValueAndUnitsTextStyledTogether;

            // Only the four tempo controls go through BuildAssignerControls. They are distinct
            // instances, so the dictionary initializer never meets a duplicate key, which would
            // make its Add throw ArgumentException.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, String> { { Bpm, "BPM" },
                                                                                                  { NoteValue, "NoteValue" },
                                                                                                  { TempoLink, "TempoLink" },
                                                                                                  { DelayTimeTempo, "DelayTimeTempo" }});

        }

        #endregion
    }
}
