/*
 * Hidden assigner view that holds a list of ChannelEffects, two-way bound to FxListDisplayList on
 * its own FxListDisplayViewModel. Each time the FxList dependency property changes it raises the
 * bubbling FxListChanged routed event from itself, so parent elements can react.
 */
using System.Collections.Generic;
using System.Windows;
using PRIRORA.DisplayUtils;
using PRIRORA.ViewModel.Effects;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    public class InvisibleFxList : AssignerControlView
    {
        public InvisibleFxList()
        {
            // Assigned before the bindings below are set up.
            DataContext = new FxListDisplayViewModel();
            MakeInvisible();
            SetDefaultAssignerControlViewModelBindings();
            SetTwoWayBinding(FxListProperty, "FxListDisplayList");
        }

        public static readonly DependencyProperty FxListProperty =
            DependencyProperty.Register("FxList", typeof(List<ChannelEffects>),
            typeof(InvisibleFxList), new UIPropertyMetadata(FxListPropertyChanged));

        public static readonly RoutedEvent FxListChangedEvent = EventManager.RegisterRoutedEvent(
            "FxListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleFxList));

        /// <summary>
        /// WPF calls this only when the property gets a different value, so changing the same list
        /// in place raises no FxListChanged.
        /// </summary>
        private static void FxListPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((InvisibleFxList)source).RaiseFxListChanged();
        }

        public List<ChannelEffects> FxList
        {
            get
            {
                return (List<ChannelEffects>)GetValue(FxListProperty);
            }
            set
            {
                SetValue(FxListProperty, value);
            }
        }

        public event RoutedEventHandler FxListChanged
        {
            add { AddHandler(FxListChangedEvent, value); }
            remove { RemoveHandler(FxListChangedEvent, value); }
        }

        private void RaiseFxListChanged()
        {
            RoutedEventArgs newEvent = new RoutedEventArgs(InvisibleFxList.FxListChangedEvent);

            newEvent.Source = this;
            this.RaiseEvent(newEvent);
        }
    }
}
