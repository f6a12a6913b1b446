/*
 * Makes a group of numbered switch functions behave like radio buttons. Each function shows an LED
 * that is on when selected and flashing when not. Switch input becomes a select or deselect
 * request passed to the group's SelectionChanged. That method clears every other member before
 * selecting one, and unless AllowNoSelection is set, it refuses to leave the group with the
 * current selection cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib.Functions
{
    public class SelectionGroup
    {
        /// <summary>
        /// Keyed by member number, 1 to count, which is also each function's index.
        /// </summary>
        private readonly Dictionary<int, PluginService> _applicationSettings;

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="SelectionGroup" /> class.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="count">The count.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="unit">The unit.</param>
        /// <param name="defaultSelection">The default selection.</param>
        /// <param name="baseColour">The buttons' base colour.</param>
        public SelectionGroup(string functionName, int count, AssignerRegularity regular = AssignerRegularity.PerConsole,
                      int unit = 0, int? defaultSelection = null, LedColourType baseColour = LedColourType.NotSet)
        {
            // Example: count 3 with defaultSelection 2 builds members 1, 2 and 3, with only member
            // 2 starting selected. A count of 0 gives an empty group, a negative count makes
            // Enumerable.Range throw, and a default outside 1..count leaves none selected.
            _applicationSettings =
                Enumerable.Range(1, count).ToDictionary(Index,
                                                        currentUtUnit =>
                                                        new PluginService(
                                                            new FunctionId(functionName, regular, unit, currentUtUnit),
                                                            defaultSelection.HasValue &&
                                                            defaultSelection.Value == currentUtUnit, SelectionChanged, baseColour));
        }
        #endregion

        /// <summary>
        /// False by default, so a selected member cannot be turned off directly, only replaced by
        /// selecting another.
        /// </summary>
        public bool AllowNoSelection { get; set; }

        private void SelectionChanged(PluginService triggeringFunction, bool nowSelected)
        {
            // Requests matching the current state change nothing.
            if (triggeringFunction.SortProject == nowSelected)
            {
                return;
            }

            // A deselect request on the selected member; refused unless an empty selection is
            // allowed.
            if (triggeringFunction.SortProject && !AllowNoSelection)
            {
                return;
            }

            // Example: with member 2 selected, pressing member 3 gives a select request for 3,
            // clears 1 and 2, then selects 3.
            foreach (var controlValue in _applicationSettings.Values.Where(
                controlValue => !ReferenceEquals(controlValue, triggeringFunction)))
            {
                controlValue.SortProject = false;
            }

            triggeringFunction.SortProject = nowSelected;
        }

        /// <summary>
        /// Identity key selector, so each member is keyed by its own number.
        /// </summary>
        private static int Index(int count)
        {
            return count;
        }

        #region Nested Type: PluginService

        private class PluginService : AssignerFunction
        {
            /// <summary>
            /// A flashing LED marks an unselected member and a steady on LED a selected one.
            /// </summary>
            private static readonly LedValueEventArgs Disabled = LedValueEventArgs.Create(LedStatus.Flash,
                                                                                          LedColourType.Black,
                                                                                          LedColourType.Black);
            private static readonly LedValueEventArgs Selectable = LedValueEventArgs.Create(LedStatus.On, LedColourType.Black,
                                                                                         LedColourType.Black);
            /// <summary>
            /// The group's SelectionChanged; members never change their own state on input, they
            /// only ask the group.
            /// </summary>
            private readonly Action<PluginService, bool> _ApplicationCount;

            /// <summary>
            /// Initialises a new instance of the <see cref="PluginService" /> class.
            /// </summary>
            /// <param name="function">The function.</param>
            /// <param name="selected">if set to <c>true</c> [selected].</param>
            /// <param name="selectionChanged">The selection changed.</param>
            /// <param name="baseColour">The base colour.</param>
            public PluginService(FunctionId function, bool selected, Action<PluginService, bool> selectionChanged, LedColourType baseColour)
                : base(function, DisplayAs.DisplayAsSwitch, selected ? Selectable : Disabled, InputValidity.InputValid, OutputValidity.OutputValid,
                       DisplayUnits.DisplayUnitsUnknown, baseColour, true)
            {
                _ApplicationCount = selectionChanged;
            }

            /// <summary>
            /// Assumes the last displayed value is LED data; any other value gives null here, and
            /// SortProject would then throw.
            /// </summary>
            private LedValueEventArgs CurrentLed
            {
                get { return LastDisplayedValue as LedValueEventArgs; }
            }

            public bool SortProject
            {
                get { return CurrentLed.LedStatus == LedStatus.On; }
                set
                {
                    var newState = value ? LedStatus.On : LedStatus.Flash;
                    // Unchanged states send nothing to the displays.
                    if (CurrentLed.LedStatus == newState)
                    {
                        return;
                    }

                    SendToDisplays(LedValueEventArgs.Create(newState, LedColourType.Black, LedColourType.Black));
                }
            }

            protected override void Input(ValueEventArgs value)
            {
                var switchValue = value as SwitchValueEventArgs;
                if (switchValue == null)
                {
                    return;
                }

                // Press toggles, On only requests selection when unselected, and Off only requests
                // deselection when selected; other switch values are ignored.
                switch (switchValue.SwitchValue)
                {
                    case SwitchEventType.Press:
                    {
                        _ApplicationCount(this, !SortProject);
                        break;
                    }
                    case SwitchEventType.On:
                    {
                        if (!SortProject)
                        {
                            _ApplicationCount(this, true);
                        }

                        break;
                    }
                    case SwitchEventType.Off:
                        if (!SortProject)
                        {
                            break;
                        }

                        _ApplicationCount(this, false);
                        break;
                }
            }
        }
        #endregion
    }
}
