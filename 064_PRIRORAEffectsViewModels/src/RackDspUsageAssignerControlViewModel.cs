/*
 * Receives rack DSP usage values through HandleDisplay and exposes three percentages for binding,
 * each raising its own property change when set.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels
{    
    /// <summary>
    /// VM for mini bar MT style rack dsp usage
    /// </summary>
    public sealed class RackDspUsageAssignerControlViewModel : AssignerControlViewModel
    {
        #region Backing Fields
        private double batchSpare;
        private double dspUsage;
        private double percentageSlot;
        #endregion

        public RackDspUsageAssignerControlViewModel()
        {
            
        }
        #region Public Properties
        /// <summary>
        /// PercentageUsed is stored in batchSpare and PercentageBatchSpare in dspUsage, so the
        /// field names do not match the properties they back.
        /// </summary>
        public double PercentageUsed
        {
            get
            {
                return batchSpare;
            }
            private set
            {
                batchSpare = value;
                OnPropertyChanged("PercentageUsed");
            }
        }

        public double PercentageBatchSpare
        {
            get
            {
                return dspUsage;
            }
            private set
            {
                dspUsage = value;
                OnPropertyChanged("PercentageBatchSpare");
            }
        }
        public double PercentageUsedBySlots
        {
            get
            {
                return percentageSlot;
            }
            private set
            {
                percentageSlot = value;
                OnPropertyChanged("PercentageUsedBySlots");
            }
        }
        #endregion
        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Arguments of any other type are ignored, and all three percentages keep their
            // previous values.
            var dspArgs = e as EffectsRackDspUsageValueEventArgs;
            if (dspArgs == null)
                return;
            // Each assignment raises its own notification, so a listener can see the first
            // percentage updated before the other two.
            PercentageUsed = dspArgs.PercentageDspUsed;
            PercentageBatchSpare = dspArgs.PercentageDspBatchSpare;
            PercentageUsedBySlots = dspArgs.PercentageDspUsedBySlots;
        }
    }
}
