/*
 * Exposes the delay effect's mode control, inc and dec switches, value and units display for
 * binding, and keeps two mode switch groups, for time and distance, in step with the mode control.
 * Mode up and down commands route through IncDelayMode and DecDelayMode, which ask one group for
 * its next mode and request that the control be set to it. When invoked, the value-change and
 * output-validity handlers push the control's mode and validity back to both groups. LoadInScope
 * binds each child control to its name within the assigner scope after loading the scoped
 * children.
 */
using System;
using System.Collections.Generic;
using AttachedCommandBehavior;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Effects.Delay
{
    public class DelayViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Delay mode.
        /// </summary>
        private EnumAssignerControlViewModel<DelayMode> _delayMode;

        public EnumAssignerControlViewModel<DelayMode> DelayMode
        {
            get => _delayMode;
            private set
            {
                _delayMode = value;
            }
        }

        //Display-specific properties

        public DelayModeValueSwitchViewModel TimeDelayModes     { get; private set; }
        public DelayModeValueSwitchViewModel DistanceDelayModes { get; private set; }

        public LedSwitchAssignerControlViewModel DelayDec {get; private set;}
        public LedSwitchAssignerControlViewModel DelayInc {get; private set;}

        public FineAdjustableRealAssignerControlData DelayValue {get; private set;}

        public ValueDisplayStringViewModel DelayDisplay {get; private set;}

        /// <summary>
        /// Wraps the mode-up handler in a bindable command; the commands call OnModeUpCommand and
        /// OnModeDownCommand rather than IncDelayMode and DecDelayMode directly.
        /// </summary>
        private SimpleCommand CreateModeUpCommand()
        {
            return new SimpleCommand
            {
                ExecuteDelegate = OnModeUpCommand
            };
        }
        private SimpleCommand CreateModeDownCommand()
        {
            return new SimpleCommand
            {
                ExecuteDelegate = OnModeDownCommand
            };
        }

        #region Events Handling

        //Summary
        //  Changes to display mode required.

        private void IncDelayMode(object parameter)
        {
            // Asks the time-mode group for the mode after the current one and requests that the
            // control change to it; the groups themselves are refreshed by DelayModeChangedCommand
            // from the control's value, not here.
            DelayMode.RequestSetValue(TimeDelayModes.GetNextDelayMode());
        }
        private void DecDelayMode(object parameter)
        {
            // The down path uses the distance-mode group, so each direction steps through its own
            // allowed set of modes.
            DelayMode.RequestSetValue(DistanceDelayModes.GetNextDelayMode());
        }

        private void DelayModeChangedCommand(object sender, EventArgs e)
        {
            //Delay mode selection has changed...
            TimeDelayModes.UpdateFromControlValue(DelayMode.Value);
            // Both groups receive the same value, and a group whose allowed modes lack it lights
            // no button and so reports no valid selection.
            DistanceDelayModes.UpdateFromControlValue(DelayMode.Value);
        }

        private void DelayModeOutputValidityChangedCommand(object sender, EventArgs e)
        {
            // Both groups share the control's output validity, and any state other than
            // OutputValid marks their command as invalid.
            TimeDelayModes.CommandValid     = (DelayMode.OutputValid == OutputValidity.OutputValid);
            DistanceDelayModes.CommandValid = (DelayMode.OutputValid == OutputValidity.OutputValid);
        }

        #endregion

        #region ILoadsInAssignerScope Support

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Scoped children load first, and the five controls then bind to their names within
            // this scope.
            LoadAllScopedChildren(assignerScope);

            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> {
                { DelayMode,       "Mode" },
                { DelayDec,        "Dec" },
                { DelayInc,        "Inc" },
                { DelayValue,      "Value" },
                { DelayDisplay,    "UnitsDisplay" }
            });
        }

        #endregion

        //Summary
        //  Methods to avoid direct connections on attached command...
        #region Attached Command Handling

        private void OnModeUpCommand(object parameter)
        {
            IncDelayMode(parameter);
        }

        private void OnModeDownCommand(object parameter)
        {
            DecDelayMode(parameter);
        }

        #endregion
    }
}
