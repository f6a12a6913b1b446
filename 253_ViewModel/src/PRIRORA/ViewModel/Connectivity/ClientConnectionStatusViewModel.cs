/*
 * Holds one ClientConnectionStatus and raises a change notification for Value only when the
 * assigned status differs from the stored one, so repeated identical assignments stay silent.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.ViewModel.Connectivity
{
    public class ClientConnectionStatusViewModel : UIFramework.ViewModel
    {
        private ClientConnectionStatus _connectionStatus;

        public ClientConnectionStatusViewModel()
        {
        }

        public ClientConnectionStatus Value
        {
            get => _connectionStatus;
            set
            {
                if (_connectionStatus == value)
                {
                    return;
                }

                _connectionStatus = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
