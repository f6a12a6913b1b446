/*
 * Base control that holds a selected group number and leaves it to a derived class to apply it.
 * Setting SelectedGroup runs SetGroup with the new value and then raises the bubbling
 * SelectedGroupChanged routed event from this control. Ancestors therefore react only after the
 * derived class has switched groups.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.WpfCustomControls;

namespace FrontPanel.Shared
{
    public class MenuSetRegistryTree : UserControl
    {
        /// <summary>
        /// The default is 1. The callback runs only when the value actually changes, so the default
        /// never reaches SetGroup, and assigning the current value again raises no event.
        /// </summary>
        public static readonly DependencyProperty SelectedGroupProperty = DependencyProperty.Register("SelectedGroup", typeof(int), typeof(MenuSetRegistryTree), new PropertyMetadata(1, OnSelectedGroupPropertyChanged));

        public static readonly RoutedEvent SelectedGroupChangedEvent = EventManager.RegisterRoutedEvent("SelectedGroupChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MenuSetRegistryTree));

        public int SelectedGroup
        {
            get { return (int)GetValue(SelectedGroupProperty); }
            set { SetValue(SelectedGroupProperty, value); }
        }

        private static void OnSelectedGroupPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MenuSetRegistryTree control = (MenuSetRegistryTree)source;
            control.HandleSelectedGroupChanged(e);
        }

        private void HandleSelectedGroupChanged(DependencyPropertyChangedEventArgs e)
        {
            int group = (int) e.NewValue;
            SetGroup(group);
            RaiseSelectedGroupChanged();
        }

        public event RoutedEventHandler SelectedGroupChanged
        {
            add { AddHandler(SelectedGroupChangedEvent, value); }
            remove { RemoveHandler(SelectedGroupChangedEvent, value); }
        }

        private void RaiseSelectedGroupChanged()
        {
            RaiseEvent(new RoutedEventArgs(SelectedGroupChangedEvent) { Source = this });
        }

        public MenuSetRegistryTree()
        {
        }

        protected virtual void SetGroup(int index)
        {
            // Derived classes must override this. On a class that does not, any change of
            // SelectedGroup throws here before the event is raised.
            throw new System.NotImplementedException("MultiGroupUserControl SetGroup() needs to be overridden and implemented in derived class");
        }
    }
}
