using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using AttachedCommandBehavior;

namespace PRIRORA.ViewModel.Delay
{
    /// <summary>
    /// View model for one delay: a mode menu, a fine-adjustable value, a unit readout and
    /// decrement/increment buttons, plus two mode-cycling buttons that step through the time modes
    /// and the distance modes.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class DelayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {

        public DelayViewModel()
        {

            // AddChildren receives the controls as they are assigned, so each property is set and
            // registered as a child in one step; LoadInScope later refers to these same instances
            // by name.
            AddChildren(DelayMode = new EnumAssignerControlViewModel<DelayMode>(),
                        DelayValue = new FineAdjustableRealAssignerControlData(0.05),
                        DelayDisplay = new ValueDisplayStringViewModel(),
                        DelayDec = new LedSwitchAssignerControlViewModel(),
                        DelayInc = new LedSwitchAssignerControlViewModel());

            // The commands are built before the switch view models because each switch takes its
            // command in its constructor.
            var timeCommand = CreateTimeModesCommand();
            var distanceCommand = CreateDistanceModesCommand();

            // The order of the modes listed here is the order the button steps through them,
            // starting from MilliSeconds.
            TimeDelayModes = new DelayModeValueSwitchViewModel("Time",
                                                               timeCommand,
                                                               NetworkTypes.DelayMode.DelayInMilliseconds,
                                                               NetworkTypes.DelayMode.DelayInSamples,
                                                               NetworkTypes.DelayMode.DelayInSeconds,
                                                               NetworkTypes.DelayMode.DelayInFrames);

            DistanceDelayModes = new DelayModeValueSwitchViewModel("Distance",
                                                                   distanceCommand,
                                                                   NetworkTypes.DelayMode.DelayInDistance,
                                                                   NetworkTypes.DelayMode.DelayInSmallDistance);

            // Handlers are attached after both switch view models exist, because each handler
            // updates both of them.
            DelayMode.ValueChanged += OnDelayModeValueChanged;
            DelayMode.OutputValidityChanged += OnDelayModeOutputValidityChanged;
        }

        /// <summary>
        /// Gets the menu of delay number which determines how the value is displayed.
        /// </summary>
        public EnumAssignerControlViewModel<DelayMode> DelayMode { get; private set; }

        /// <summary>
        /// Gets the different delay mode options that are switched between via a button that
        /// selects the relevant delay mode option click by click.   The grouping of the delay mode options
        /// by form (time or distance) is purely a user convenience.  This command can be used to
        /// switch between delay modes implemented in controllers that are not divided into these
        /// groupings.
        /// </summary>
        public DelayModeValueSwitchViewModel TimeDelayModes { get; private set; }

        /// <summary>
        /// Gets the different delay mode options that are switched between via a button that
        /// selects the relevant delay mode option click by click.   The grouping of the delay mode options
        /// by form (time or distance) is purely a user convenience.  This command can be used to
        /// switch between delay modes implemented in controllers that are not divided into these
        /// groupings.
        /// </summary>
        public DelayModeValueSwitchViewModel DistanceDelayModes { get; private set; }

        /// <summary>
        /// Gets the button to decrement the delay value.
        /// </summary>
        public LedSwitchAssignerControlViewModel DelayDec { get; private set; }
        
        /// <summary>
        /// Gets the button to increment the delay value.
        /// </summary>
        public LedSwitchAssignerControlViewModel DelayInc { get; private set; }

        /// <summary>
        /// Gets the delay value.
        /// </summary>
        public FineAdjustableRealAssignerControlData DelayValue { get; private set; }

        /// <summary>
        /// Gets the delay display as string.
        /// </summary>
        public ValueDisplayStringViewModel DelayDisplay { get; private set; }

        #region Private members
        /// <summary>
        /// The command runs ExecuteTimeModesCommand, which asks the mode control for the next time
        /// mode.
        /// </summary>
        private SimpleCommand CreateTimeModesCommand()
        {
            return new SimpleCommand { ExecuteDelegate = ExecuteTimeModesCommand };
        }

        private SimpleCommand CreateDistanceModesCommand()
        {
            return new SimpleCommand { ExecuteDelegate = ExecuteDistanceModesCommand };
        }

        /// <summary>
        /// Switches between delay modes implemented in controllers that are not divided into groups
        /// based on form (time or distance) by selecting the next item in a list of delay mode options,
        /// clicking through the options one by one.
        /// </summary>
        /// <param name="parameter">Not used</param>
        private void SelectNextTimeDelayMode(object parameter)
        {
            // RequestSetValue only asks for the new mode; the switch lists are refreshed when
            // ValueChanged fires, not here.
            DelayMode.RequestSetValue(TimeDelayModes.GetNextDelayMode());
        }

        /// <summary>
        /// Switches between delay modes implemented in controllers that are not divided into groups
        /// based on form (time or distance) by selecting the next item in a list of delay mode options,
        /// click by click.
        /// </summary>
        /// <param name="parameter">Not used</param>
        private void SelectNextDistanceDelayMode(object parameter)
        {
            // Same flow as the time button, but the next mode comes from the distance list.
            DelayMode.RequestSetValue(DistanceDelayModes.GetNextDelayMode());
        }

        /// <summary>
        /// Indicates that the value corresponding to the delay mode option being displayed has changed, and
        /// consequently triggers re-generation of the list of delay mode options to rotate through
        /// when the delay mode switching button is pressed. 
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void OnDelayModeValueChanged(Object sender, EventArgs e)
        {
            // Determine the delay mode options that the user can switch through
            TimeDelayModes.UpdateFromControlValue(DelayMode.Value);
            // Both lists are updated on every change, so each switch can work out its next mode
            // from the current mode, whichever group that mode belongs to.
            DistanceDelayModes.UpdateFromControlValue(DelayMode.Value);
        }

        /// <summary>
        /// Notifies that the consumer that the validity of the delay mode control has changed and
        /// therefore the validity of the command to switch between the delay mode options must be
        /// possibly updated.
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void OnDelayModeOutputValidityChanged(Object sender, EventArgs e)
        {
            // Both mode buttons are enabled only once a parameter value has been received; in any
            // other validity state they are disabled.
            TimeDelayModes.CommandValid = DelayMode.OutputValid == OutputValidity.OutputValid;
            DistanceDelayModes.CommandValid = DelayMode.OutputValid == OutputValidity.OutputValid;
        }

        #endregion

        #region Implementation of ILoadsInAssignerScope
        /// <summary>
        /// Adds the children of this view model to the given assigner scope, i.e.
        /// those requiring support for assigning and naming.   Also adds an items-to-view
        /// control name and a short description to each child added
        /// to the scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope in which to load the view-model.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Scoped children are loaded first, and then the five controls are named under the
            // keys that views bind to.
            LoadAllScopedChildren(assignerScope);

            // These keys are the control names used for binding, so renaming one breaks the link
            // to its control.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { DelayMode, "Mode" },
                { DelayDec, "Dec" },
                { DelayInc, "Inc" },
                { DelayValue, "Value" },
                { DelayDisplay, "UnitsDisplay" }
            });
        }

        /// <summary>
        /// The command parameter is passed along but never read.
        /// </summary>
        private void ExecuteTimeModesCommand(object parameter)
        {
            SelectNextTimeDelayMode(parameter);
        }

        private void ExecuteDistanceModesCommand(object parameter)
        {
            SelectNextDistanceDelayMode(parameter);
        }

        #endregion
    }
}
