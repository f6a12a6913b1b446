using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PRIRORA.UIFramework
{
    /// <summary>
    /// Wrapper class for ObservableCollection that adds methods for enabling/disabling collection changed notifications
    /// and methods for adding and clearing the collection ranges.
    /// NOTE: DOES NOT WORK WITH DATABINDING UPDATES!
    /// CONVERT ITEM BACK TO ObservableCollection AT APPLICATION LAYER.
    /// </summary>
    /// <typeparam name="T">The type of the collection item.</typeparam>
    public class RangeEnabledObservableCollection<T> : ObservableCollection<T>
    {
        private bool m_notificationsEnabled = true;

        /// <summary>
        /// Default constructor; does nothing special.
        /// </summary>
        public RangeEnabledObservableCollection()
            : base()
        { }

        /// <summary>
        /// Disables the collection changed notification
        /// </summary>
        public void DisableCollectionChangedNotifications()
        {
            m_notificationsEnabled = false;
        }

        /// <summary>
        /// Enables the collection changed notification
        /// </summary>
        public void EnableCollectionChangedNotifications()
        {
            m_notificationsEnabled = true;
            // Enabling always raises a Reset, even if nothing changed while notifications were
            // off.
            RaiseResetIfEnabled();
        }

        /// <summary>
        /// Adds a range of items to the collection, broadcast an event if the collection changed
        /// notifications are not disabled.
        /// </summary>
        /// <param name="items">Range of items to add</param>
        public void AddRange(IEnumerable<T> items)
        {
            // Items is changed directly so that each item raises no event; only one Reset follows
            // at the end.
            CheckReentrancy();

            foreach(T item in items)
                Items.Add(item);

            // While notifications are disabled, no event is raised here; the Reset raised when
            // they are enabled again covers these changes.
            RaiseResetIfEnabled();
        }

        /// <summary>
        /// Clears the collection and adds a range of items, broadcast an event if the collection changed
        /// notifications are not disabled.
        /// </summary>
        /// <param name="items">New range of items to add</param>
        public void ClearAndAddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            // If enumerating the items throws partway through, the collection stays cleared or
            // half-filled and no event is raised.
            Items.Clear();

            foreach(T item in items)
                Items.Add(item);

            RaiseResetIfEnabled();
        }

        private void RaiseResetIfEnabled()
        {
            if(m_notificationsEnabled)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                // Reset carries no item details, so listeners must reread the whole collection.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
