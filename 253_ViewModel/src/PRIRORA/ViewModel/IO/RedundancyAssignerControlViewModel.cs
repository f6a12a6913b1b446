/*
 * Holds the redundancy state shown by an assigner control. HandleDisplay unpacks a Redundancy
 * value from incoming display events into six properties, and each property raises PropertyChanged
 * only when its value actually changes.
 */
using PRIRORA.Utils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.ViewModel.IO
{
    public class RedundancyAssignerControlViewModel 
        : AssignerControlViewModel
    {
        public RedundancyAssignerControlViewModel()
        {
            
        }

        /// <summary>
        /// Setters are private, so only HandleDisplay writes these properties.
        /// </summary>
        public RedundancyScheme Scheme
        {
            get { return scheme; }
            private set
            {
                if (scheme == value)
                    return;

                scheme = value;
                OnPropertyChanged(nameof(Scheme));
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            private set
            {
                if (isEnabled == value)
                    return;

                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public RedundancyStatus RedundancyStatus
        {
            get { return redundancyStatus; }
            private set
            {
                if (redundancyStatus == value)
                    return;

                redundancyStatus = value;
                OnPropertyChanged(nameof(RedundancyStatus));
            }
        }

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            private set
            {
                if (isReadOnly == value)
                    return;

                isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public RedundancyRank Rank
        {
            get { return rank; }
            private set
            {
                if (rank == value)
                    return;

                rank = value;
                OnPropertyChanged(nameof(Rank));
            }
        }

        public RedundantResourcesStatus ResourcesStatus
        {
            get { return resourcesStatus; }
            private set
            {
                if (resourcesStatus == value)
                    return;

                resourcesStatus = value;
                OnPropertyChanged(nameof(ResourcesStatus));
            }
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Events with any other argument type are ignored and leave every property unchanged.
            if (!(e is RedundancyValueEventArgs rvea))
                return;

            Redundancy redundancy = rvea.Redundancy;

            // Each assignment fires its own notification, so listeners may see a mix of old and
            // new values until all six lines have run.
            IsReadOnly = redundancy.IsReadOnly;
            Rank = redundancy.Rank;
            Scheme = redundancy.Scheme;
            IsEnabled = redundancy.IsEnabled;
            RedundancyStatus = redundancy.RedundancyStatus;
            ResourcesStatus = redundancy.ResourcesStatus;
        }

        private RedundancyScheme scheme;
        private bool isEnabled;
        private bool isReadOnly;
        private RedundancyRank rank;
        private RedundantResourcesStatus resourcesStatus;
        private RedundancyStatus redundancyStatus;
    }
}
