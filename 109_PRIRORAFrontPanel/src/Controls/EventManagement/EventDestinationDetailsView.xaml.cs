/*
 * Code-behind for a panel that edits the selected event destination of an EventManagerViewModel
 * supplied through EventManagerDataContext. Buttons open their context menus in code. A type menu
 * changes the destination's type. Toggle buttons test or disable the destination by passing ids
 * and checked states to the selected view models. A type is applied only when the press and the
 * release land on the same menu item: press handlers store the item in a shared field, and release
 * handlers compare against it, apply the type and then clear it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ChannelView.Controls.Common;
using PRIRORA.FrontPanel.Data.EventManagement;
using PRIRORA.TempestUtils;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.EventManagement
{
    public partial class EventDestinationDetailsView
    {
        #region - Fields -
        /// <summary>
        /// Menu item that got the latest mouse or touch press, or null when no press is pending; a
        /// press on one item and a release on another applies nothing.
        /// </summary>
        private object m_touchedDestinationMenuItem;
        #endregion

        public EventDestinationDetailsView()
        {
            InitializeComponent();
        }

        #region - Properties -

        public static readonly DependencyProperty EventManagerDataContextProperty = DependencyProperty.Register("EventManagerDataContext", typeof(EventManagerViewModel), typeof(EventDestinationDetailsView), new PropertyMetadata(null, (o, e) => (o as EventDestinationDetailsView)?.OnEventManagerDataContextChanged(e)));

        public EventManagerViewModel EventManagerDataContext
        {
            get { return (EventManagerViewModel)GetValue(EventManagerDataContextProperty); }
            set { SetValue(EventManagerDataContextProperty, value); }
        }

        private void OnEventManagerDataContextChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Defaults to false and is written only by RoutingMenu_IsVisibleChanged, so it follows the
        /// routing menu's visibility.
        /// </summary>
        public static readonly DependencyProperty IsRoutingMenuShowingProperty = DependencyProperty.Register("IsRoutingMenuShowing", typeof(bool), typeof(EventDestinationDetailsView), new PropertyMetadata(false));

        public bool IsRoutingMenuShowing
        {
            get { return (bool)GetValue(IsRoutingMenuShowingProperty); }
            set { SetValue(IsRoutingMenuShowingProperty, value); }
        }
        #endregion

        #region - Events -
        /// <summary>
        /// Opens the button's own ContextMenu anchored to the button, using the placement set on
        /// the button through ContextMenuService; a button with no ContextMenu is ignored.
        /// </summary>
        private void ButtonWithContextMenu_OpenContext(object sender, RoutedEventArgs e)
        {
            if (sender is Button clickedButton && clickedButton.ContextMenu != null)
            {
                clickedButton.ContextMenu.Placement = ContextMenuService.GetPlacement(clickedButton);
                clickedButton.ContextMenu.PlacementTarget = clickedButton;
                clickedButton.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// The menu item's DataContext must be a boxed EventDestinationType, or the unboxing cast
        /// throws. The selected destination's UniqueId and that type go to the selected event's
        /// view model.
        /// </summary>
        private void SetEventDestinationType(object sender)
        {
            var eventManagerDataContext = EventManagerDataContext;
            if (eventManagerDataContext != null && 
                eventManagerDataContext.SelectedEventDestinationViewModel?.EventDestination != null && 
                sender is MenuItem menuItem)
            {
                eventManagerDataContext.SelectedEventViewModel.SetEventDestinationType(eventManagerDataContext.SelectedEventDestinationViewModel.EventDestination.UniqueId, (NetworkTypes.Events.EventDestinationType)menuItem.DataContext);
            }
        }

        private void EventDestinationTypeSelectMenuItem_OnPreviewMouseDown(object sender, RoutedEventArgs e)
        {
            m_touchedDestinationMenuItem = sender;
        }

        private void EventDestinationTypeSelectMenuItem_OnTouchDown(object sender, TouchEventArgs e)
        {
            m_touchedDestinationMenuItem = sender;
        }

        /// <summary>
        /// The type is applied only if the press was on this same item. The stored item is cleared
        /// in every case, so a later release cannot reuse a stale press.
        /// </summary>
        private void EventDestinationTypeSelectMenuItem_OnPreviewMouseUp(object sender, RoutedEventArgs e)
        {
            if (m_touchedDestinationMenuItem != null && m_touchedDestinationMenuItem.Equals(sender))
            {
                SetEventDestinationType(sender);
            }
            m_touchedDestinationMenuItem = null;
        }

        /// <summary>
        /// The enclosing ContextMenu is closed before the ShouldHandleTouchEvents check, so the
        /// menu shuts even when this release applies no type.
        /// </summary>
        private void EventDestinationTypeSelectMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            (sender as MenuItem)?.FindVisualParent<ContextMenu>()?.SetValue(ContextMenu.IsOpenProperty, false);

            if (!ProcessUtil.ShouldHandleTouchEvents)
            {
                return;
            }

            if (m_touchedDestinationMenuItem != null && m_touchedDestinationMenuItem.Equals(sender))
            {
                SetEventDestinationType(sender);
            }
            m_touchedDestinationMenuItem = null;
        }

        /// <summary>
        /// Both checking and unchecking send a Test request carrying the selected event id, the
        /// selected destination id and the new Checked state; nothing is sent without a selected
        /// event and destination.
        /// </summary>
        private void TestEventDestinationButton_OnCheckedChanged(object sender, RoutedEventArgs e)
        {
            var eventManagerDataContext = EventManagerDataContext;
            if (EventManagerDataContext?.SelectedEventViewModel?.Event != null && 
                EventManagerDataContext.SelectedEventDestinationViewModel?.EventDestination != null && 
                sender is PriroraButton clickedButton)
            {
                eventManagerDataContext.SelectedEventDestinationViewModel.Test(new NetworkTypes.Events.TestEventDestinationValueEventArgs(eventManagerDataContext.SelectedEventViewModel.Event.UniqueId, eventManagerDataContext.SelectedEventDestinationViewModel.EventDestination.UniqueId, clickedButton.Checked));
            }
        }

        private void RoutingMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is RoutingMenu menu)
            {
                IsRoutingMenuShowing = menu.IsVisible;
            }
        }

        /// <summary>
        /// The Checked state is inverted, so a checked button sends false to
        /// SetEventDestinationDisabled. A non-null DataContext is also required.
        /// </summary>
        private void DisableButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && 
                EventManagerDataContext?.SelectedEventViewModel?.Event != null && 
                EventManagerDataContext.SelectedEventDestinationViewModel?.EventDestination != null && 
                sender is PriroraButton clickedButton)
            {
                EventManagerDataContext.SelectedEventDestinationViewModel.SetEventDestinationDisabled(!clickedButton.Checked);
            }
        }
        #endregion
    }
}
