/*
 * Turns clicks, touches and header presses on the event list into selection and editing calls on
 * an EventManagerViewModel. That view model is held in the EventManagerDataContext property,
 * separate from the list's own DataContext. When that property changes, the EventChanged
 * subscription moves from the old model's selected event to the new one's. Each such change
 * scrolls the matching row into view once the current dispatcher work has finished. Events,
 * sources and destinations are addressed by UniqueId.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.FrontPanel.Data.EventManagement;
using PRIRORA.TempestUtils;

namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    public partial class EventsListView : UserControl
    {
        public EventsListView() => InitializeComponent();

        public EventManagerViewModel EventManagerDataContext
        {
            get => (EventManagerViewModel)GetValue(EventManagerDataContextProperty);
            set => SetValue(EventManagerDataContextProperty, value);
        }

        /// <summary>
        /// Detaching from the old value first stops a replaced view model from scrolling this list.
        /// </summary>
        private void OnEventManagerDataContextChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue is EventManagerViewModel oldDataContext)
                oldDataContext.SelectedEventViewModel.EventChanged -= EventManagerViewModel_SelectedEventChanged;

            if (args.NewValue is EventManagerViewModel newDataContext)
                newDataContext.SelectedEventViewModel.EventChanged += EventManagerViewModel_SelectedEventChanged;
        }

        private void EventManagerViewModel_SelectedEventChanged(object sender, EventArgs e)
        {
            // Needs both the list view model, to find the row, and a selected event; otherwise
            // nothing scrolls.
            if (DataContext is PRIRORA.ViewModel.Events.EventListDisplayViewModel dataContext
                && EventManagerDataContext?.SelectedEventViewModel?.Event is {} selectedEvent)
            {
                // It seems like the ListBox doesn't scroll the selected item into view
                // when it's in the mid of updating events so we wait until the update
                // has finished and then scroll.
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // The row is found by UniqueId rather than by reference, and only once the
                        // deferred action runs, so the lookup sees the list after the update. If
                        // the id is no longer present, nothing scrolls.
                        PRIRORA.ViewModel.Events.Event scrollToEvent =
                            dataContext.EventList.FirstOrDefault(eObj => eObj.UniqueId == selectedEvent.UniqueId);

                        if (scrollToEvent != null)
                            (EventsListBox as ListBox).ScrollIntoView(scrollToEvent);
                    }));
            }
        }

        private void EditColumnHeader_OnClick(object sender, RoutedEventArgs e)
        {
            if (EventManagerDataContext is {} dataContext)
            {
                // This is true only when every listed event is already being edited, and the loop
                // then turns editing off for all; otherwise it turns editing on for all. Example:
                // three events with two of them editing gives false, so all three are set to
                // editing. An empty list gives true, and the loop does nothing.
                bool shouldEdit = dataContext.ListViewModel.EventList.All(eventObj =>
                    dataContext.EditingEventIds.Contains(eventObj.UniqueId));

                foreach (PRIRORA.ViewModel.Events.Event eventObj in dataContext.ListViewModel.EventList)
                    dataContext.SetIsEditingEvent(eventObj.UniqueId, !shouldEdit);
            }
        }

        private void EventListItem_OnInput(object sender, InputEventArgs e)
        {
            // Touch input is dropped unless touch handling is enabled for the process; other input
            // kinds go on to selection.
            if (e is TouchEventArgs
                && !ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            if (sender is FrameworkElement element
                && element.DataContext is PRIRORA.ViewModel.Events.Event eventObj)
            {
                EventManagerDataContext?.ListViewModel.SetSelectedEvent(eventObj.UniqueId);
            }
        }

        private void EventRowEditButton_OnClick(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is PRIRORA.ViewModel.Events.Event eventObj)
                EventManagerDataContext?.ToggleEditingEvent(eventObj.UniqueId);
        }

        private void EventSource_OnClick(object sender, RoutedEventArgs e)
        {
            // Tag carries the owning event and DataContext carries the source, because selection
            // needs both ids. The destination handler below follows the same pattern.
            if (sender is FrameworkElement element
                && element.Tag is PRIRORA.ViewModel.Events.Event eventObj
                && element.DataContext is PRIRORA.ViewModel.Events.EventSource eventSource)
            {
                EventManagerDataContext?.ListViewModel.SetSelectedEventSource(eventObj.UniqueId, eventSource.UniqueId);
            }
        }

        private void EventDestination_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element
                && element.Tag is PRIRORA.ViewModel.Events.Event eventObj
                && element.DataContext is PRIRORA.ViewModel.Events.EventDestination eventDestination)
            {
                EventManagerDataContext?.ListViewModel.SetSelectedEventDestination(eventObj.UniqueId,
                    eventDestination.UniqueId);
            }
        }

        /// <summary>
        /// The default is null. The callback passes the old and new values on so the EventChanged
        /// subscription can be moved.
        /// </summary>
        public static readonly DependencyProperty EventManagerDataContextProperty =
            DependencyProperty.Register("EventManagerDataContext", typeof(EventManagerViewModel), typeof(EventsListView),
                new PropertyMetadata(null, (o, e) => (o as EventsListView)?.OnEventManagerDataContextChanged(e)));
    }
}
