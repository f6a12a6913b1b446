/*
 * Code-behind for a panel that shows and edits the selected event of an EventManagerViewModel set
 * through EventManagerDataContext. When that property changes, the view moves its handlers from
 * the old selected event view model to the new one and refreshes the name box. The name box is
 * refreshed again whenever the selected event raises EventChanged or EventUpdated. Clicks on
 * source and destination items select them in the list view model by event and item ids. Text
 * typed in the name box goes back through SetEventName. A trigger-type menu uses
 * press-then-release matching on the same item before applying a type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.FrontPanel.Data.EventManagement;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    public partial class EventDetailsView
    {
        #region - Fields -
        /// <summary>
        /// Trigger menu item from the latest press; release handlers act only when the release is
        /// on the same item, then reset this field to null.
        /// </summary>
        private object m_touchedTriggerMenuItem;
        #endregion

        public EventDetailsView()
        {
            InitializeComponent();
        }

        #region - Properties -

        public static readonly DependencyProperty EventManagerDataContextProperty = DependencyProperty.Register("EventManagerDataContext", typeof(EventManagerViewModel), typeof(EventDetailsView), new PropertyMetadata(null, (o, e) => (o as EventDetailsView)?.OnEventManagerDataContextChanged(e)));

        public EventManagerViewModel EventManagerDataContext
        {
            get { return (EventManagerViewModel)GetValue(EventManagerDataContextProperty); }
            set { SetValue(EventManagerDataContextProperty, value); }
        }

        /// <summary>
        /// Old handlers are removed before new ones are added, so a replaced view model no longer
        /// calls into this view. EventChanged and EventUpdated both go to the same handler.
        /// SelectedEventViewModel is dereferenced without a check, so it must be set on any view
        /// model assigned here.
        /// </summary>
        private void OnEventManagerDataContextChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue is EventManagerViewModel oldDataContext)
            {
                oldDataContext.SelectedEventViewModel.EventUpdated -= SelectedEvent_OnUpdated;
                oldDataContext.SelectedEventViewModel.EventChanged -= SelectedEvent_OnUpdated;
            }
            if (args.NewValue is EventManagerViewModel newDataContext)
            {
                newDataContext.SelectedEventViewModel.EventChanged += SelectedEvent_OnUpdated;
                newDataContext.SelectedEventViewModel.EventUpdated += SelectedEvent_OnUpdated;
            }
            RefreshEventNameTextBox();
        }

        private void SelectedEvent_OnUpdated(object sender, EventArgs e)
        {
            RefreshEventNameTextBox();
        }
        #endregion

        #region - Events -

        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.ContextMenu != null)
            {
                button.ContextMenu.Placement = ContextMenuService.GetPlacement(button);
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// The clicked element carries the event in Tag and the source in DataContext. Only when
        /// both have those types are their UniqueIds passed to SetSelectedEventSource.
        /// </summary>
        private void EventSource_OnClick(object sender, RoutedEventArgs e)
        {
            var eventManagerDataContext = EventManagerDataContext;
            if (eventManagerDataContext != null && 
                    sender is FrameworkElement element && 
                    element.Tag is Event passedEvent && 
                    element.DataContext is EventSource eventSource)
            {
                var eventId = passedEvent.UniqueId;
                var sourceId = eventSource.UniqueId;
                eventManagerDataContext.ListViewModel.SetSelectedEventSource(eventId, sourceId);
            }
        }

        /// <summary>
        /// Follows the same pattern as EventSource_OnClick, with an EventDestination as DataContext
        /// and SetSelectedEventDestination as the target.
        /// </summary>
        private void EventDestination_OnClick(object sender, RoutedEventArgs e)
        {
            var eventManagerDataContext = EventManagerDataContext;
            if (eventManagerDataContext != null && 
                    sender is FrameworkElement element && 
                    element.Tag is Event passedEvent && 
                    element.DataContext is EventDestination eventDestination
               )
            {
                var eventId = passedEvent.UniqueId;
                var destinationId = eventDestination.UniqueId;
                eventManagerDataContext.ListViewModel.SetSelectedEventDestination(eventId, destinationId);
            }
        }

        /// <summary>
        /// The menu item's DataContext must be a boxed EventTriggerType, or the cast throws.
        /// </summary>
        private void SetEventTriggerType(object sender)
        {
            var eventManagerDataContext = EventManagerDataContext;
            if (eventManagerDataContext != null && 
                sender is MenuItem menuItem)
            {
                eventManagerDataContext.SelectedEventViewModel.SetEventTriggerType((NetworkTypes.Events.EventTriggerType)menuItem.DataContext);
            }
        }

        private void EventTriggerTypeSelectMenuItem_OnPreviewMouseDown(object sender, RoutedEventArgs e)
        {
            m_touchedTriggerMenuItem = sender;
        }

        private void EventTriggerTypeSelectMenuItem_OnTouchDown(object sender, TouchEventArgs e)
        {
            m_touchedTriggerMenuItem = sender;
        }

        /// <summary>
        /// The mouse path finishes on Click rather than on a mouse-up handler; the trigger is
        /// applied only if the press was on this item.
        /// </summary>
        private void EventTriggerTypeSelectMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (m_touchedTriggerMenuItem != null && m_touchedTriggerMenuItem.Equals(sender))
            {
                SetEventTriggerType(sender);
            }
            m_touchedTriggerMenuItem = null;
        }

        /// <summary>
        /// The enclosing ContextMenu is closed before the ShouldHandleTouchEvents check, so the
        /// menu shuts even when this release applies nothing.
        /// </summary>
        private void EventTriggerTypeSelectMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            (sender as MenuItem)?.FindVisualParent<ContextMenu>()?.SetValue(ContextMenu.IsOpenProperty, false);

            if(!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            if (m_touchedTriggerMenuItem != null && m_touchedTriggerMenuItem.Equals(sender))
            {
                SetEventTriggerType(sender);
            }
            m_touchedTriggerMenuItem = null;
        }

        /// <summary>
        /// Every change to the box's text is passed at once to SetEventName.
        /// </summary>
        private void EventItemName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var eventManagerDataContext = EventManagerDataContext;
            if (eventManagerDataContext != null && sender is PriroraTextBox txt)
            {
                eventManagerDataContext.SelectedEventViewModel.SetEventName(txt.Text);
            }
        }
        #endregion

        /// <summary>
        /// Invoke runs the update synchronously on the view's dispatcher thread, so callers on
        /// other threads are marshalled to the UI thread. When no event is selected, the box keeps
        /// its current text.
        /// </summary>
        private void RefreshEventNameTextBox()
        {
            Dispatcher?.Invoke(
                            () =>
                            {
                                var @event = EventManagerDataContext?.SelectedEventViewModel?.Event;
                                if (@event != null)
                                {
                                    EventNameTextBox.Text = @event.Name;
                                }
                            }
                            );
        }
    }
}
