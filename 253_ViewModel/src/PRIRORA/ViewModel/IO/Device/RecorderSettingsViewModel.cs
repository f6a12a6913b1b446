/*
 * Exposes recorder routing state for one channel block to the UI and forwards recorder routing
 * commands. The state arrives through events on the Callback of the assigned
 * RecorderRoutingViewModel: the selected channel block id, the send and return route names, and
 * three routability flags. The RoutingViewModel setter moves all four event subscriptions from the
 * old instance to the new one. Every command method does nothing while no routing view model is
 * assigned.
 */
using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.ViewModels.RecorderRouting;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.IO.Device
{
    public class RecorderSettingsViewModel : PRIRORA.UIFramework.ViewModel
    {
        /// <summary>
        /// Both route-name collections are created once and are only cleared and refilled, so UI
        /// bindings to them keep working across updates.
        /// </summary>
        private readonly ObservableCollection<string> sendRouteNames = new ObservableCollection<string>();

        private readonly ObservableCollection<string> returnRouteNames = new ObservableCollection<string>();

        private short currentChannelBlockId;

        private bool canMakeAllRoutes;

        private bool canClearDestinationRoutes;

        private bool canClearAllRoutes;

        private RecorderRoutingViewModel routingViewModel;

        public RecorderSettingsViewModel()
        {
        }

        /// <summary>
        /// These properties have private setters that raise no change notification. The event
        /// handlers call OnPropertyChanged themselves after writing them.
        /// </summary>
        public short CurrentChannelBlockId
        {
            get { return currentChannelBlockId; }
            private set { currentChannelBlockId = value; }
        }

        public ObservableCollection<string> SendRouteNames
        {
            get { return sendRouteNames; }
        }

        public ObservableCollection<string> ReturnRouteNames
        {
            get { return returnRouteNames; }
        }

        public bool CanMakeAllRoutes
        {
            get { return canMakeAllRoutes; }
            private set { canMakeAllRoutes = value; }
        }

        public bool CanClearDestinationRoutes
        {
            get { return canClearDestinationRoutes; }
            private set { canClearDestinationRoutes = value; }
        }

        public bool CanClearAllRoutes
        {
            get { return canClearAllRoutes; }
            private set { canClearAllRoutes = value; }
        }

        public RecorderRoutingViewModel RoutingViewModel
        {
            get { return routingViewModel; }
            set
            {
                // Assigning the same instance again returns early, which keeps the handlers from
                // being subscribed twice to one callback.
                if (value == routingViewModel)
                {
                    return;
                }

                // Handlers are removed from the old callback before the switch, so events from a
                // replaced routing view model no longer update this instance.
                if (routingViewModel != null)
                {
                    var callback = routingViewModel.Callback;
                    callback.ChannelBlockReturnRouteNamesChanged -= OnReturnRouteNamesChanged;
                    callback.ChannelSendRouteNamesChanged -= OnSendRouteNamesChanged;
                    callback.HasRecorderRoutabilityChanged -= OnHasRecorderRoutabilityChanged;
                    callback.SelectedChannelBlockIdsChanged -= OnSelectedChannelBlockIdsChanged;
                }

                routingViewModel = value;

                if (routingViewModel != null)
                {
                    var callback = routingViewModel.Callback;
                    callback.SelectedChannelBlockIdsChanged += OnSelectedChannelBlockIdsChanged;
                    callback.HasRecorderRoutabilityChanged += OnHasRecorderRoutabilityChanged;
                    callback.ChannelSendRouteNamesChanged += OnSendRouteNamesChanged;
                    callback.ChannelBlockReturnRouteNamesChanged += OnReturnRouteNamesChanged;
                }
            }
        }

        private void OnSelectedChannelBlockIdsChanged(object nameToken, ChannelBlockIdArrayEventArgs e)
        {
            // Only the first selected id is shown, and an empty selection becomes 0. The int id is
            // cast to short to match CurrentChannelBlockId.
            CurrentChannelBlockId = (short) (e.ChannelBlockIds.Length > 0 ? e.ChannelBlockIds[0] : 0);
            OnPropertyChanged("CurrentChannelBlockId");
        }

        private void OnReturnRouteNamesChanged(object nameToken, ChannelBlockRouteNamesEventArgs e)
        {
            // The return route names are replaced wholesale through UpdateUI rather than merged,
            // so names from a previously selected block do not remain.
            UpdateUI(() =>
                     {
                         ReturnRouteNames.Clear();
                         ReturnRouteNames.AddRange(e.ChannelBlockRouteNames);
                     }, false);
        }

        private void OnSendRouteNamesChanged(object nameToken, ChannelBlockRouteNamesEventArgs e)
        {
            // The send route names use the same clear-and-refill step as the return route names.
            UpdateUI(() =>
                     {
                         SendRouteNames.Clear();
                         SendRouteNames.AddRange(e.ChannelBlockRouteNames);
                     }, false);
        }

        private void OnHasRecorderRoutabilityChanged(object nameToken, BoolListValueEventArgs e)
        {
            // The flag list is positional: entry 0 enables making all routes, entry 1 enables
            // clearing destination routes and entry 2 enables clearing all routes. The list must
            // hold at least three entries.
            CanMakeAllRoutes = e.BoolListValue[0];
            CanClearDestinationRoutes = e.BoolListValue[1];
            CanClearAllRoutes = e.BoolListValue[2];

            OnPropertyChanged("CanMakeAllRoutes");
            OnPropertyChanged("CanClearDestinationRoutes");
            OnPropertyChanged("CanClearAllRoutes");
        }

        public void SetChannelBlockId(short channelBlockId)
        {
            if (routingViewModel == null)
            {
                return;
            }

            // The id is wrapped in a one-element array. CurrentChannelBlockId changes only when
            // the callback reports the new selection through OnSelectedChannelBlockIdsChanged.
            routingViewModel.SetChannelBlockIds(new int[] { channelBlockId });
        }

        public void ClearChannelBlockId()
        {
            if (routingViewModel == null)
            {
                return;
            }

            // An empty array clears the selection, and OnSelectedChannelBlockIdsChanged maps an
            // empty selection to id 0.
            routingViewModel.SetChannelBlockIds(new int[] { });
        }

        public void MakeAllRoutes()
        {
            if (routingViewModel == null)
            {
                return;
            }

            // Like the other commands, this only delegates. The CanMakeAllRoutes flag is not
            // checked here.
            routingViewModel.MakeRecorderRoutes();
        }

        public void ClearDestRoutes()
        {
            if (routingViewModel == null)
            {
                return;
            }

            routingViewModel.ClearDestinations();
        }

        public void ClearAllRoutes()
        {
            if (routingViewModel == null)
            {
                return;
            }

            routingViewModel.ClearAll();
        }
    }
}
