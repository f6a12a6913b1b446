/*
 * Tracks FX slot counts from four integer assigner controls and exposes them as read-only
 * properties, raising a property change whenever a control's value changes. LoadInScope binds the
 * controls to named assigner controls, and after that values arrive through each control's
 * IntValueChanged event. A derived SlotsUsage percentage is recomputed only when the DSP maximum
 * or the in-use count changes.
 */
using System.Collections.Generic;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels
{
    /// <summary>
    /// holds GUI elements for FXD
    /// </summary>
    public class OverallSlotsUsageViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Backing Fields
               
        /// <summary>
        /// Readonly and created in the constructor; each starts at 0 until its bound control
        /// reports a value.
        /// </summary>
        private readonly IntAssignerControlViewModel maxSlotsInUse;
        private readonly IntAssignerControlViewModel maxSlotsDsp;
        private readonly IntAssignerControlViewModel numSlotsInUse;
        private readonly IntAssignerControlViewModel numSlotsWithDsp;
        private double slotsUsageBackingField;
        #endregion

        public OverallSlotsUsageViewModel()
        {
            AddChildren(
                maxSlotsInUse = new IntAssignerControlViewModel(0), 
                maxSlotsDsp = new IntAssignerControlViewModel(0), 
                numSlotsInUse = new IntAssignerControlViewModel(0),
                numSlotsWithDsp = new IntAssignerControlViewModel(0));

            // Each control has its own handler so that the matching property name is raised; only
            // two of the four handlers also recompute SlotsUsage.
            maxSlotsInUse.IntValueChanged += MaxSlotsInUseChanged;
            maxSlotsDsp.IntValueChanged += MaxSlotsDspChanged;
            numSlotsInUse.IntValueChanged += NumSlotsInUseChanged;  
            numSlotsWithDsp.IntValueChanged += NumSlotsWithDspChanged;
        }

        #region Public Properties

        /// <summary>
        /// These properties read straight through to the controls, so no separate state can drift
        /// from them.
        /// </summary>
        public int MaxNumSlotsInUse
        {
            get
            {
                return maxSlotsInUse.IntValue;
            }
        }

        public int MaxNumSlotsWithDsp
        {
            get
            {
                return maxSlotsDsp.IntValue;
            }
        }

        /// <summary>
        /// The number of FX slots in use display
        /// </summary>
        public int NumSlotsInUse
        {
            get 
            {
                return numSlotsInUse.IntValue;
            }
        }

        public int NumSlotsWithDsp
        {
            get
            {
                return numSlotsWithDsp.IntValue;
            }
        }
        
        /// <summary>
        /// The percentage of slots in use display
        /// </summary>
        public double SlotsUsage
        {
            get
            {
                return slotsUsageBackingField;
            }
            // Raises a change on every assignment, even when the new value equals the old one.
            private set
            {
                slotsUsageBackingField = value;
                OnPropertyChanged("SlotsUsage");
            }
        }
        #endregion

        #region Event Handlers

        private void MaxSlotsInUseChanged(object sender, System.EventArgs e)
        {
            // The in-use maximum plays no part in the SlotsUsage calculation, so only its own
            // property is raised.
            OnPropertyChanged(@"MaxNumSlotsInUse");
        }

        private void MaxSlotsDspChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(@"MaxNumSlotsWithDsp");
            UpdateSlotsUsageDisplay();
        }

        private void NumSlotsInUseChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(@"NumSlotsInUse");
            UpdateSlotsUsageDisplay();
        }

        /// <summary>
        /// The DSP slot count plays no part in the SlotsUsage calculation either, so nothing is
        /// recomputed here.
        /// </summary>
        private void NumSlotsWithDspChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(@"NumSlotsWithDsp");
        }

        #endregion

        #region ILoadsInAssignerScope Members

        /// <summary>
        /// Loads in scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {maxSlotsInUse, "MaxFxSlotsAllowedInUse"},
                {maxSlotsDsp, "MaxFxSlotsAllowedDsp" },
                {numSlotsInUse, "NumFxSlotsInUse"},
                { numSlotsWithDsp, "NumFxSlotsWithDsp" }
            });
        }

        #endregion

        #region private methods

        /// <summary>
        /// Divides the in-use count by the DSP maximum and scales the result to a percentage; for 3
        /// in use and a DSP maximum of 12 the result is 3 / 12 * 100 = 25.0.
        /// </summary>
        private void UpdateSlotsUsageDisplay()
        {
            var intValueNumSlotsInUse = (double)numSlotsInUse.IntValue;
            var intValueNumMaxSlotsInUse = (double) maxSlotsDsp.IntValue;
            // A zero maximum gives 0 instead of the infinity or NaN that double division by zero
            // would produce.
            if (intValueNumMaxSlotsInUse != 0)
            {
                SlotsUsage = (intValueNumSlotsInUse /  intValueNumMaxSlotsInUse) * 100;
            }
            else
            {
                SlotsUsage = 0;
            }
        }

        #endregion
    }
}
