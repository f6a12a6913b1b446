/*
 * Holds the shared, newest-first collection of status-bar entries behind a singleton, and runs
 * adding and searching through the UI-thread helper so the ObservableCollection is touched from
 * the dispatcher.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.StatusBar
{
    public class StatusBarList : Singleton<StatusBarList>
    {
        public StatusBarList()
        {
            StatusBarMsgList = new ObservableCollection<StatusBarListEntry>();
        }

        private ObservableCollection<StatusBarListEntry> _statusBarMsgList;
        public ObservableCollection<StatusBarListEntry> StatusBarMsgList
        {
            get { return _statusBarMsgList; }
            set { _statusBarMsgList = value; }
        }

        public void AddMessage(StatusBarListEntry message)
        {
            // Inserting at index 0 keeps the newest entries first, which
            // GetLatestPersistentMessage relies on.
            UIThreadHelper.InvokeInUIThread(() => StatusBarMsgList.Insert(0, message), DispatcherPriority.Normal);
        }

        public StatusBarListEntry GetLatestPersistentMessage()
        {
            StatusBarListEntry statusBarListEntry = null;

            // FirstOrDefault gives the newest persistent entry, or null when no entry is
            // persistent.
            UIThreadHelper.InvokeInUIThread(() => statusBarListEntry = StatusBarMsgList.FirstOrDefault(m => m.IsPersistent), DispatcherPriority.Normal);

            return statusBarListEntry;
        }
    }
}
