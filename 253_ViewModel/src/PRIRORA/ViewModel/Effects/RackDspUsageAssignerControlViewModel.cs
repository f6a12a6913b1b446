/*
 * Assigner control that shows three DSP usage percentages for the effects rack. HandleDisplay
 * copies them from EffectsRackDspUsageValueEventArgs into properties, and each property raises
 * PropertyChanged when set.
 */
namespace PRIRORA.ViewModel.Effects
{
    using NetworkTypes;
    using UIFramework.Assigner;

    public sealed class RackDspUsageAssignerControlViewModel : AssignerControlViewModel
    {
        private double percentageUsed;
        private double percentageBatchSpare;
        private double percentageUsedBySlots;

        public RackDspUsageAssignerControlViewModel()
        {
        }

        public double PercentageUsed { get { return percentageUsed; } private set { percentageUsed = value; OnPropertyChanged("PercentageUsed"); } }

        public double PercentageBatchSpare { get { return percentageBatchSpare; } private set { percentageBatchSpare = value; OnPropertyChanged("PercentageBatchSpare"); } }

        public double PercentageUsedBySlots { get { return percentageUsedBySlots; } private set { percentageUsedBySlots = value; OnPropertyChanged("PercentageUsedBySlots"); } }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Any other kind of ValueEventArgs is ignored, so the last shown percentages stay as
            // they were.
            if (!(e is EffectsRackDspUsageValueEventArgs v)) return;
            PercentageUsed = v.PercentageDspUsed;
            PercentageBatchSpare = v.PercentageDspBatchSpare;
            PercentageUsedBySlots = v.PercentageDspUsedBySlots;
        }
    }
}
