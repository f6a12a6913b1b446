/*
 * Code-behind for the event manager sidebar, which acts on the set of events being edited in an
 * EventManagerViewModel taken from DataContext. The view keeps at most one subscription, in
 * m_subscribedDataContext: Loaded subscribes, Unloaded unsubscribes, and DataContextChanged does
 * both. The button handlers work through that field. The disable button's checked state is
 * recomputed when the editing ids change, or when an edited event's enabled state changes. Delete,
 * disable and duplicate each loop over a copy of the editing ids.
 */
using System;
using System.Linq;
using System.Windows;
using PRIRORA.FrontPanel.Data.EventManagement;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    public partial class EventManagerSidebarContentView
    {

        #region - Fields -

        /// <summary>
        /// View model whose events this view currently handles; null when not subscribed.
        /// </summary>
        private EventManagerViewModel m_subscribedDataContext;
        #endregion

        public EventManagerSidebarContentView()
        {
            InitializeComponent();
        }

        #region - Events -

        /// <summary>
        /// The null check on the field stops Loaded from adding a second set of handlers after
        /// DataContextChanged has already subscribed.
        /// </summary>
        private void SubscribeToDataContextIfNotSubscribed()
        {
            if (DataContext is EventManagerViewModel dataContext && m_subscribedDataContext == null)
            {
                dataContext.EditingEventIdsChanged += EventManager_EditingEventIdsChanged;
                dataContext.EventEnabledStateChanged += EventManager_EventEnabledStateChanged;
                m_subscribedDataContext = dataContext;
            }
        }

        private void UnsubscribeFromDataContextEvents()
        {
            if (m_subscribedDataContext != null)
            {
                m_subscribedDataContext.EventEnabledStateChanged -= EventManager_EventEnabledStateChanged;
                m_subscribedDataContext.EditingEventIdsChanged -= EventManager_EditingEventIdsChanged;
                m_subscribedDataContext = null;
            }
        }

        /// <summary>
        /// Unsubscribing first leaves the field empty so the new DataContext can be attached. A
        /// DataContext that is not an EventManagerViewModel leaves the view unsubscribed.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UnsubscribeFromDataContextEvents();
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SubscribeToDataContextIfNotSubscribed();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UnsubscribeFromDataContextEvents();
        }

        /// <summary>
        /// The button is checked only if at least one event is being edited and none of those
        /// events is enabled; an id with no matching event counts as disabled. Example: editing ids
        /// 3 and 5, with 3 disabled and 5 enabled, gives false. No editing ids also gives false.
        /// </summary>
        private void RefreshDisableButtonCheckedState()
        {
            DisableButton.Checked = (m_subscribedDataContext.EditingEventIds.Count > 0) && 
                                    m_subscribedDataContext.EditingEventIds.All(eventId => !(m_subscribedDataContext.ListViewModel.EventWithUniqueId(eventId)?.IsEnabled ?? false));
        }

        private void EventManager_EditingEventIdsChanged(object sender, EventArgs e)
        {
            RefreshDisableButtonCheckedState();
        }

        private void EventManager_EventEnabledStateChanged(object sender, IntValueEventArgs e)
        {
            // Changes to events outside the editing set are ignored.
            if (e != null && m_subscribedDataContext.EditingEventIds.Contains(e.IntValue))
            {
                RefreshDisableButtonCheckedState();
            }
        }

        private void EditModeButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dataContext = m_subscribedDataContext;
            if (dataContext != null)
            {
                dataContext.IsEditModeOn = !dataContext.IsEditModeOn;
            }
        }

        /// <summary>
        /// The loop runs over a copy of the ids, so DeleteEvent and ToggleEditingEvent can change
        /// EditingEventIds without breaking it; each id is deleted, then toggled.
        /// </summary>
        private void DeleteButton_OnHoldReleased(object sender, RoutedEventArgs e)
        {
            var dataContext = m_subscribedDataContext;
            if (dataContext != null)
            {
                foreach (var eventId in dataContext.EditingEventIds.ToList())
                {
                    dataContext.ListViewModel.DeleteEvent(eventId);
                    dataContext.ToggleEditingEvent(eventId);
                }
            }
        }

        /// <summary>
        /// The button's Checked value is passed unchanged to SetEventEnabled for every edited
        /// event.
        /// </summary>
        private void DisableButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is WpfCustomControls.PriroraButton clickedButton && 
                m_subscribedDataContext != null)
            {
                foreach (var eventId in m_subscribedDataContext.EditingEventIds.ToList())
                {
                    m_subscribedDataContext.ListViewModel.SetEventEnabled(eventId, clickedButton.Checked);
                }
            }
        }

        /// <summary>
        /// Each edited event is duplicated once.
        /// </summary>
        private void DuplicateButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is WpfCustomControls.PriroraButton && 
                m_subscribedDataContext != null)
            {
                foreach (var eventId in m_subscribedDataContext.EditingEventIds.ToList())
                {
                    m_subscribedDataContext.ListViewModel.DuplicateEvent(eventId);
                }
            }
        }
        #endregion
    }
}
