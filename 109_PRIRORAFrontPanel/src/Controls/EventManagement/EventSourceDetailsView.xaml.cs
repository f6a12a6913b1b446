/*
 * Code-behind for the event-source details panel. It turns button, menu and touch input into calls
 * on the EventManagerViewModel held in the EventManagerDataContext dependency property. Each
 * handler reads that context and walks to the selected event and the selected event source,
 * stopping quietly when any link is missing, so input made before a selection does nothing.
 * Event-source type menu items are chosen by a press-then-release pair: a mouse or touch press
 * records the item in m_touchedSourceMenuItem, and the release applies the type only if it lands
 * on that same item. Routing-menu visibility is mirrored into the IsRoutingMenuShowing dependency
 * property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.FrontPanel.Controls.EventManagement.SourceSettings;
using PRIRORA.FrontPanel.Data.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TempestUtils;
using PRIRORA.ViewModel.Events;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    //========================================================================================================================
    public partial class EventSourceDetailsView
    //========================================================================================================================
    {
        //--------------------------------------------------------------------------------------------------------------------
        private object m_touchedSourceMenuItem;
        //--------------------------------------------------------------------------------------------------------------------

        //====================================================================================================================
        public EventSourceDetailsView()
        //--------------------------------------------------------------------------------------------------------------------
        {
            InitializeComponent();
        }

        //====================================================================================================================
        
        public static readonly DependencyProperty EventManagerDataContextProperty =
            DependencyProperty.Register("EventManagerDataContext", typeof (EventManagerViewModel), typeof (EventSourceDetailsView),  new PropertyMetadata(null, 
                (o, e) => (o as EventSourceDetailsView)?.OnEventManagerDataContextChanged(e)));

        //--------------------------------------------------------------------------------------------------------------------
        
        public static readonly DependencyProperty IsRoutingMenuShowingProperty =
            DependencyProperty.Register("IsRoutingMenuShowing", typeof (bool), typeof (EventSourceDetailsView),  new PropertyMetadata(false));

        //====================================================================================================================
        
        public EventManagerViewModel EventManagerDataContext
        //--------------------------------------------------------------------------------------------------------------------
        {
            // EventManagerDataContext defaults to null, and its change callback casts the owner
            // with "as" before forwarding to OnEventManagerDataContextChanged; every handler below
            // treats a null context as "do nothing".
            get { return (EventManagerViewModel) GetValue(EventManagerDataContextProperty); }
            set
            //----------------------------------------------------------------------------------------------------------------
            {
                // The setter only calls SetValue, and WPF bindings write the dependency property
                // without going through this wrapper, so any reaction to a new context belongs in
                // the change callback, not here.
                SetValue(EventManagerDataContextProperty, value);                
            }
            //----------------------------------------------------------------------------------------------------------------

        }
        
        //--------------------------------------------------------------------------------------------------------------------
        private void OnEventManagerDataContextChanged(DependencyPropertyChangedEventArgs args)
        //--------------------------------------------------------------------------------------------------------------------
        {
        }          
   
        //--------------------------------------------------------------------------------------------------------------------
        public bool IsRoutingMenuShowing
        //--------------------------------------------------------------------------------------------------------------------
        {
            // IsRoutingMenuShowing defaults to false and has no change callback;
            // RoutingMenu_IsVisibleChanged is the only code here that writes it.
            get { return (bool) GetValue(IsRoutingMenuShowingProperty); }
            set { SetValue(IsRoutingMenuShowingProperty, value); }
        }


        #region Button With Context Menu Events
        
        //--------------------------------------------------------------------------------------------------------------------
        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Non-Button senders and buttons without a ContextMenu are ignored; the placement
            // comes from the ContextMenuService attached property on the button, so each button's
            // XAML decides where its menu opens.
            if (sender is Button button && button.ContextMenu != null)
            {
                button.ContextMenu.Placement = ContextMenuService.GetPlacement(button);
                // The placement target is set before IsOpen so the menu is positioned from the
                // pressed button.
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.IsOpen = true;
            }
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        private void SetEventSourceType(object sender)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Reached only from the release handlers after a matching press; each guard returns
            // silently when there is no context, no selected event source, or the sender is not a
            // MenuItem.
            var eventManagerDataContext = EventManagerDataContext;
            if (eventManagerDataContext == null)
                return;

            var eventSource = eventManagerDataContext.SelectedEventSourceViewModel?.EventSource;
            if (eventSource == null)
                return;

            if (!(sender is MenuItem))
                return;

            var menuItem = (MenuItem)sender;
            // The source is cast to EventModule for its UniqueId, and the item's DataContext is
            // unboxed as EventSourceType, so a source of another type or an item bound to anything
            // else throws InvalidCastException; the type is applied through the selected event,
            // not the selected source.
            eventManagerDataContext.SelectedEventViewModel.SetEventSourceType(((EventModule) eventSource).UniqueId,
                (EventSourceType) menuItem.DataContext);
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        private void EventSourceTypeSelectMenuItem_OnPreviewMouseDown(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Records the pressed item so the release handlers can check that the release lands on
            // it; a press on one item dragged onto another applies nothing.
            m_touchedSourceMenuItem = sender;
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void EventSourceTypeSelectMenuItem_OnTouchDown(object sender, TouchEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Touch presses record into the same field as mouse presses, so either kind of press
            // can pair with a release.
            m_touchedSourceMenuItem = sender;
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void EventSourceTypeSelectMenuItem_OnPreviewMouseUp(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // MenuItem equality is reference equality, so for example a press on item A and a
            // release on item B fails this test, sets nothing, and the field is still cleared
            // below.
            if (m_touchedSourceMenuItem != null && m_touchedSourceMenuItem.Equals(sender))
                SetEventSourceType(sender);

            // Cleared on every release, matched or not, so an old press cannot pair with a later
            // release.
            m_touchedSourceMenuItem = null;
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        private void EventSourceTypeSelectMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // The menu is closed first and always, even when touch handling is off;
            // FindVisualParent climbs from the item up to its ContextMenu.
            var contextMenu = (sender as MenuItem)?.FindVisualParent<ContextMenu>();
            if (contextMenu != null)
                contextMenu.IsOpen = false;

            // When touch events are not to be handled, the method returns here and leaves
            // m_touchedSourceMenuItem set rather than cleared.
            if (!ProcessUtil.ShouldHandleTouchEvents)
                return;

            if (m_touchedSourceMenuItem != null && m_touchedSourceMenuItem.Equals(sender))
                SetEventSourceType(sender);

            m_touchedSourceMenuItem = null;
        }
        #endregion


        #region new event stuff
        
        //--------------------------------------------------------------------------------------------------------------------
        private void TestEventSourceButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Needs the selected event, the selected source and a PriroraButton sender; the test
            // carries the event's UniqueId, the source module's UniqueId and the button's Checked
            // state, so a checked button sends true and an unchecked one sends false.
            var context = EventManagerDataContext;
            if (EventManagerDataContext?.SelectedEventViewModel?.Event == null)
                return;

            var eventSource = EventManagerDataContext.SelectedEventSourceViewModel?.EventSource;
            if (eventSource == null)
                return;

            if (sender is PriroraButton priroraButton)
            {
                context.SelectedEventSourceViewModel.Test(
                    new TestEventSourceValueEventArgs(context.SelectedEventViewModel.Event.UniqueId, ((EventModule) eventSource).UniqueId,
                        priroraButton.Checked));
            }
        }

        //--------------------------------------------------------------------------------------------------------------------
        private void RoutingMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Only a RoutingMenu sender, matched by its full type name, is copied, so
            // IsRoutingMenuShowing tracks that menu's IsVisible.
            if (sender is PRIRORA.ChannelView.Controls.Common.RoutingMenu menu)
            {
                IsRoutingMenuShowing = menu.IsVisible;
            }
        }
        
        //--------------------------------------------------------------------------------------------------------------------
        private void DisableButton_OnClick(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------------------------------------------------------
        {
            // Needs both this control's own DataContext and the EventManagerDataContext chain down
            // to the selected event and source.
            if (DataContext == null)
                return;
            
            if (EventManagerDataContext?.SelectedEventViewModel?.Event == null)
                return;
            
            var eventSource = EventManagerDataContext.SelectedEventSourceViewModel?.EventSource;
            if (eventSource == null)
                return;

            if (sender is PriroraButton priroraButton)
            {
                // The disabled flag is the inverse of the button: Checked true sends false,
                // leaving the source enabled, and Checked false sends true.
                EventManagerDataContext.SelectedEventSourceViewModel.SetEventSourceDisabled(!priroraButton.Checked);
            }
        }
        #endregion
    }      
}
