/*
 * Holds the DSP allocation profile for one effect type. The profile is rebuilt from incoming usage
 * data and published through the Allocation property.
 */
namespace PRIRORA.ViewModel.Effects
{
    using UIFramework;
    using NetworkTypes;

    public sealed class EffectTypeDspUsageViewModel : ViewModel
    {
        private DspAllocationProfile allocation;

        public EffectTypeDspUsageViewModel()
        {
        }

        public DspAllocationProfile Allocation { get { return allocation; } private set { allocation = value; OnPropertyChanged("Allocation"); } }

        public void UpdateFromUsageData(EffectsRackTypeDspUsageValueEventArgs.TypeDspUsageData usageData)
        {
            // The profile is built before UpdateUI. Only the assignment and its PropertyChanged
            // notification for Allocation run inside the delegate.
            var v = new DspAllocationProfile(usageData);
            UpdateUI(() => Allocation = v);
        }
    }
}
