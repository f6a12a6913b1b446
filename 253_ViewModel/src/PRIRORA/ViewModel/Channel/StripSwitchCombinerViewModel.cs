/*
 * Combines a strip's select and spill LED switches into one on/off state and one colour, plus a
 * link mode that changes how a select is sent. Both switches report state and colour changes to
 * two handlers. These raise property change notices and then StateOrColourChanged, so listeners
 * can read the new State and Colour. LoadInScope binds the three controls by name.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using AssignerTypes = PRIRORA.NetworkTypes.Enums;
using System.Collections.Generic;
using System;

namespace PRIRORA.ViewModel.Channel
{
    public class StripSwitchCombinerViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Colour returned when the switch being shown has no colour set. It is Red unless the
        /// constructor is given another colour.
        /// </summary>
        private readonly LedColourType defaultColour;

        public event EventHandler StateOrColourChanged;
        
        public StripSwitchCombinerViewModel(LedColourType defaultColour = LedColourType.Red)
        {
            this.defaultColour = defaultColour;
            AddChildren(
                SelectSwitch = new LedSwitchAssignerControlViewModel(),
                SpillSwitch = new LedSwitchAssignerControlViewModel(),
                LinkMode = new EnumAssignerControlViewModel<AssignerTypes.PathLinkMode>());
            // Both switches get the same two handlers, so a change on either one refreshes the
            // combined values.
            SelectSwitch.BoolLedStateChanged += FormatComponentAndAddCommand;
            SelectSwitch.MainColourChanged += InsertStubAndAddCommand;
            SpillSwitch.BoolLedStateChanged += FormatComponentAndAddCommand;
            SpillSwitch.MainColourChanged += InsertStubAndAddCommand;
        }

        public EnumAssignerControlViewModel<AssignerTypes.PathLinkMode> LinkMode { get; private set; }
        public LedSwitchAssignerControlViewModel SelectSwitch { get; private set; }
        public LedSwitchAssignerControlViewModel SpillSwitch { get; private set; }

        /// <summary>
        /// True when at least one of the two switches is on.
        /// </summary>
        public bool State { get { return SelectSwitch.BoolLedState | SpillSwitch.BoolLedState; } }

        /// <summary>
        /// Returns the select switch colour when it is on, otherwise the spill switch colour.
        /// If that colour is none, returns the value from constructor.
        /// </summary>
        public LedColourType Colour
        {
            get
            {
               // For example, with select off and spill reporting NotSet, the spill colour is
               // picked first and then replaced by defaultColour.
               var colour = SelectSwitch.BoolLedState ? SelectSwitch.MainColour : SpillSwitch.MainColour;
               return colour != LedColourType.NotSet ? colour : defaultColour;
            }
        }
        
        private void InsertStubAndAddCommand(object sender, EventArgs e)
        {
            // A colour-only change cannot alter State, so only Colour is announced.
            OnPropertyChanged(nameof(Colour));
            StateOrColourChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FormatComponentAndAddCommand(object sender, EventArgs e)
        {
            // A state change also announces Colour, because Colour chooses the select or spill
            // colour according to the select state.
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(Colour));        
            StateOrColourChanged?.Invoke(this, EventArgs.Empty);
        }

        public void PerformSelect()
        {
            // In quick link mode select only ever turns on, so repeated calls never deselect; an
            // on switch sends nothing.
            if (LinkMode.Value == AssignerTypes.PathLinkMode.QuickLink)
            {
                if (!SelectSwitch.BoolLedState)
                {
                    SelectSwitch.SendOn();
                }
            }
            else
            {
                // In any other link mode a press is sent, whatever the switch's current state.
                SelectSwitch.SendPress();
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { SelectSwitch, "SelectSwitch" },
                    { SpillSwitch, "SpillSwitch" },
                    { LinkMode, "LinkMode" },
                });
        }
    }
}
