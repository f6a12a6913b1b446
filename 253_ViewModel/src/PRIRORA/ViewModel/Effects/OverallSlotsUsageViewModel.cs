/*
 * Tracks four integer slot counts that the assigner binds by name, and turns two of them into a
 * percentage. Each control's IntValueChanged handler raises PropertyChanged for its matching
 * read-only property. Changes to the in-use count or to the DSP slot limit also recompute
 * SlotsUsage, which raises its own notification.
 */
using System;

namespace PRIRORA.ViewModel.Effects
{
    using UIFramework;
    using UIFramework.Assigner;

    public class OverallSlotsUsageViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly IntAssignerControlViewModel maxNumSlotsInUse;
        private readonly IntAssignerControlViewModel maxNumSlotsWithDsp;
        private readonly IntAssignerControlViewModel numSlotsInUse;
        private readonly IntAssignerControlViewModel numSlotsWithDsp;
        /// <summary>
        /// Holds the percentage of numSlotsInUse over maxNumSlotsWithDsp. It stays 0 until one of
        /// those two counts changes.
        /// </summary>
        private double slotsUsage;

        public OverallSlotsUsageViewModel()
        {
            AddChildren(new ViewModel[] { maxNumSlotsInUse = new IntAssignerControlViewModel(),
                                          maxNumSlotsWithDsp = new IntAssignerControlViewModel(),
                                          numSlotsInUse = new IntAssignerControlViewModel(),
                                          numSlotsWithDsp = new IntAssignerControlViewModel()
            });

            maxNumSlotsInUse.IntValueChanged += MaxNumSlotsInUseOnIntValueChanged;
            maxNumSlotsWithDsp.IntValueChanged += MaxNumSlotsWithDspOnIntValueChanged;
            numSlotsInUse.IntValueChanged += NumSlotsInUseOnIntValueChanged;
            numSlotsWithDsp.IntValueChanged += NumSlotsWithDspOnIntValueChanged;
        }

        public int MaxNumSlotsInUse { get { return maxNumSlotsInUse.IntValue; } }
        public int MaxNumSlotsWithDsp { get { return maxNumSlotsWithDsp.IntValue; } }
        public int NumSlotsInUse { get { return numSlotsInUse.IntValue; } }
        public int NumSlotsWithDsp { get { return numSlotsWithDsp.IntValue; } }

        public double SlotsUsage
        {
            get { return slotsUsage; }
            private set { slotsUsage = value; OnPropertyChanged("SlotsUsage"); }
        }

        /// <summary>
        /// Only the DSP slot limit and the in-use count feed SlotsUsage, so this handler and the
        /// NumSlotsWithDsp handler only notify.
        /// </summary>
        private void MaxNumSlotsInUseOnIntValueChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("MaxNumSlotsInUse");
        }

        private void MaxNumSlotsWithDspOnIntValueChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("MaxNumSlotsWithDsp");
            CalculateUsage();
        }

        private void NumSlotsInUseOnIntValueChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("NumSlotsInUse");
            CalculateUsage();
        }

        private void NumSlotsWithDspOnIntValueChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("NumSlotsWithDsp");
        }

        /// <summary>
        /// The cast to double avoids integer division: 3 slots in use against a limit of 12 gives
        /// 25, whereas 3 / 12 in integers would give 0. A zero limit is mapped to 0 rather than to
        /// an infinite or NaN percentage.
        /// </summary>
        private void CalculateUsage()
        {
            var num = numSlotsInUse.IntValue;
            var den = maxNumSlotsWithDsp.IntValue;
            if (den != 0)
            {
                SlotsUsage = ((double)num) / den * 100;
            }
            else
            {
                SlotsUsage = 0;
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The controls are private, so these names are the only link between the assigner's
            // counts and the public properties.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { maxNumSlotsInUse, "MaxFxSlotsAllowedInUse" },
                { maxNumSlotsWithDsp, "MaxFxSlotsAllowedDsp" },
                { numSlotsInUse, "NumFxSlotsInUse" },
                { numSlotsWithDsp, "NumFxSlotsWithDsp" }
            });
        }
    }
}
