/*
 * Turns a connection-data event into a list of named rows for a list view, and turns a command
 * from that view into an integer event sent back through the assigner control. HandleDisplay
 * rebuilds the whole list each time connection data arrives, then raises the change notification
 * through the ListViewDisplayList property. The SelectionChangedThing command calls
 * DisconnectNetwork with the view's command parameter.
 */
using System.Collections.Generic;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Helper;
using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;



namespace PRIRORA.ViewModel.Connectivity
{
    #region ListViewDisplayItem
    /// <summary>
    /// Pairs a display name with the connection it stands for, so the view can show text while the
    /// row keeps the underlying data.
    /// </summary>
    public class ListViewDisplayItem
    {
        public ListViewDisplayItem()
        { }

        public string Name
        {
            get { return name; } 
            set { name = value; }
        }

        public EndpointConnectionData ConnData
        {
            get { return connData; }
            set { connData = value; }
        }

        private string name;
        private EndpointConnectionData connData;
    }
    #endregion

    ///////////////////////////////////////////////////////////////////
    #region ConnectivityListViewDisplayViewModel
    public class  ConnectivityListViewDisplayViewModel: AssignerControlViewModel 
    {
        public ConnectivityListViewDisplayViewModel()
        {
            SelectionChangedThing = new AttachedCommandBehavior.SimpleCommand { ExecuteDelegate = DisconnectNetwork };
        }

        public List<ListViewDisplayItem> ListViewDisplayList
        {
            get { return _ListViewDisplayList; }
            // The setter discards the assigned value and only raises the change notification.
            // Callers must therefore fill _ListViewDisplayList before assigning, as HandleDisplay
            // does.
            set { OnPropertyChanged("ListViewDisplayList"); }
        }

        public ICommand SelectionChangedThing { get; protected set; }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            ConnectionDataValueEventArgs data = e as ConnectionDataValueEventArgs;
            // Any event that is not connection data is ignored, and the current list stays as it
            // was.
            if (data == null)
            {
                return;
            }

            _Connects = data.Connections;

            // A fresh list replaces the old one instead of being cleared, so a list already handed
            // to the view is not altered.
            _ListViewDisplayList = new List<ListViewDisplayItem>();

            foreach (var endpoint in _Connects)
            {
                if (endpoint is ClientConnectionData)
                {
                    var client = endpoint as ClientConnectionData;
                    _ListViewDisplayList.Add(new ListViewDisplayItem
                                                 {
                                                     Name = client.EndpointUserName, ConnData = client
                                                 });
                }
                else if (endpoint is ServerConnectionData)
                {
                    // Server rows join the model and the user name with one space, so model "M1"
                    // and user "Desk" give "M1 Desk". Entries that are neither client nor server
                    // get no row.
                    var server = endpoint as ServerConnectionData;
                    _ListViewDisplayList.Add(new ListViewDisplayItem
                                                 {
                                                     Name = server.ServerModel + " " + server.EndpointUserName,
                                                     ConnData = server
                                                 });
                }
            }

            ListViewDisplayList = _ListViewDisplayList;
        }

        private void DisconnectNetwork(object index)
        {
            // The command parameter is unboxed straight to int, so a parameter that is not a boxed
            // int throws InvalidCastException.
            EventAssignerControl.Send(new IntValueEventArgs((int)index));
        }

        private List<ListViewDisplayItem> _ListViewDisplayList = null;
        private List<EndpointConnectionData> _Connects;

    }
    #endregion
}
