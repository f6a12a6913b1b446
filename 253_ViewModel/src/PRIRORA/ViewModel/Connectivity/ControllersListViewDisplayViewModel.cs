/*
 * Turns connection-data events into a bound list of controller rows. HandleDisplay ignores any
 * event that does not carry connection data and builds a new collection from the client
 * connections only. It then replaces the whole list through the property setter, so bindings get
 * one change notification per event.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Connectivity;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Connectivity
{
    /// <summary>
    /// One display row; ConnInfo holds the client connection the row was built from, next to the
    /// display strings taken from it.
    /// </summary>
    public class ControllersListDisplayItem
    {
        public string Name { get; set; }
        public string Endpoint { get; set; }
        public string Mode { get; set; }
        public string Port { get; set; }
        public ClientConnectionStatus Status { get; set; }
        public EndpointConnectionData ConnInfo {  get; set; }
    }

    public class ControllersListViewDisplayViewModel : AssignerControlViewModel
    {
        private ObservableCollection<ControllersListDisplayItem> _ControllersDisplayList;
        private ICommand _SelectionChanged;

        public ControllersListViewDisplayViewModel()
        {
            _ControllersDisplayList = null;
        }

        public ObservableCollection<ControllersListDisplayItem> ControllersDisplayList
        {
            get { return _ControllersDisplayList; }
            set
            {
                _ControllersDisplayList = value;
                OnPropertyChanged("ControllersDisplayList");
            }
        }

        public ICommand SelectionChanged
        {
            get { return _SelectionChanged; }
            protected set
            {
                _SelectionChanged = value;
            }
        }

        /// <summary>
        /// Runs for each display event; when the event is not a ConnectionDataValueEventArgs, the
        /// current list is left as it was rather than cleared.
        /// </summary>
        protected override void HandleDisplay(ValueEventArgs e)
        {
            var ConnectionDataargs = e as ConnectionDataValueEventArgs;

            if (ConnectionDataargs == null)
                return;

            var dataList = ConnectionDataargs.Connections;

            var tmpColl = new ObservableCollection<ControllersListDisplayItem>();

            foreach (var conn in dataList)
            {
                // Entries that are not ClientConnectionData are skipped, so the list can be
                // shorter than Connections, or empty.
                var client = conn as ClientConnectionData;
                if (client == null)
                    continue;

                // Mode is text derived from the status through ClientStatusDescription, and Port
                // is always left empty.
                tmpColl.Add(new  ControllersListDisplayItem()
                {
                    Name = client.EndpointMachineName,
                    Endpoint = client.EndPointIpAddress,
                    Status = client.ClientStatus,
                    Mode = client.ClientStatus.ClientStatusDescription(),
                    Port = "",
                    ConnInfo = client,
                });
            }
            // Assigning a fresh collection instead of editing the old one raises PropertyChanged
            // for the whole list at once.
            ControllersDisplayList = tmpColl;
        }
    }
}
