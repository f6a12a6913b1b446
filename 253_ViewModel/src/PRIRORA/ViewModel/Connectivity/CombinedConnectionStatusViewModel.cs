/*
 * Merges several client connection statuses into one combined status. The constructor subscribes
 * to each input's PropertyChanged and computes the result once, and every later change on any
 * input recomputes it from all inputs. ConnectedOk wins if any input has it, otherwise
 * AwaitingAuthorisation if any input awaits it, otherwise Disconnected. The combined result is
 * written into the Value of the CurrentConnectionStatus object in place, so listeners bind to that
 * object's Value.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.Connectivity
{
    public class CombinedConnectionStatusViewModel : IHasConnectionStatus
    {
        private readonly ClientConnectionStatusViewModel[] _clientConnectionStatuses;
        private ClientConnectionStatusViewModel _currentConnectionStatus = new ClientConnectionStatusViewModel();

        public CombinedConnectionStatusViewModel(params ClientConnectionStatusViewModel[] clientConnectionStatusVms)
        {
            _clientConnectionStatuses = clientConnectionStatusVms;
            foreach (var s in clientConnectionStatusVms)
            {
                s.PropertyChanged += RecalculateInEventLoop;
            }
            SetConnectionStatus();
        }

        public ClientConnectionStatusViewModel CurrentConnectionStatus
        {
            get => _currentConnectionStatus;
            set => _currentConnectionStatus = value;
        }

        /// <summary>
        /// Ignores which input changed and what changed, and recomputes from the whole set.
        /// </summary>
        private void RecalculateInEventLoop(object sender, System.EventArgs e)
        {
            SetConnectionStatus();
        }

        private void SetConnectionStatus()
        {
            // Disconnected is the result when no input is connected or awaiting authorisation,
            // including when no inputs were passed.
            CurrentConnectionStatus.Value = ClientConnectionStatus.Disconnected;
            bool anyConnecting = false;
            bool anyConnected = false;
            foreach (var ccsvm in _clientConnectionStatuses)
            {
                // Example: inputs {AwaitingAuthorisation, ConnectedOk} set both flags, and the
                // anyConnected branch below gives ConnectedOk.
                anyConnected |= ccsvm.Value == ClientConnectionStatus.ConnectedOk;
                anyConnecting |= ccsvm.Value == ClientConnectionStatus.AwaitingAuthorisation;
            }

            if (anyConnected)
            {
                CurrentConnectionStatus.Value = ClientConnectionStatus.ConnectedOk;
                return;
            }

            if (anyConnecting)
            {
                CurrentConnectionStatus.Value = ClientConnectionStatus.AwaitingAuthorisation;
            }
        }
    }
}
