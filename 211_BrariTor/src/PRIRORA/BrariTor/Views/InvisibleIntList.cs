/*
 * Hidden assigner view that holds a list of ints, two-way bound to IntListDisplayList on its own
 * RegularityIntListViewModel, plus an IntListRegularity value bound from the view model. Each
 * change of the IntList dependency property raises the bubbling IntListChanged routed event from
 * this control. The list starts empty rather than null.
 */
using System.Collections.Generic;
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    public class InvisibleIntList : AssignerControlView
    {
        public InvisibleIntList()
        {
            DataContext = new RegularityIntListViewModel();
            MakeInvisible();
            // The default is null, so this assignment already counts as a change and raises
            // IntListChanged once during construction; it also keeps IntList non-null until the
            // binding supplies a list.
            IntList = new List<int>();
            SetDefaultAssignerControlViewModelBindings();
            SetBinding(IntListRegularityProperty, "IntListRegularity");
            // Unlike the regularity binding above, this one is two-way, so a new list set on the
            // control flows back to the view model.
            SetTwoWayBinding(IntListProperty, "IntListDisplayList");
        }

        public static readonly DependencyProperty IntListProperty =
            DependencyProperty.Register("IntList", typeof(List<int>),
            typeof(InvisibleIntList), new UIPropertyMetadata(null, IntListPropertyChanged));

        /// <summary>
        /// Defaults to PerConsole until the binding supplies a value.
        /// </summary>
        public static readonly DependencyProperty IntListRegularityProperty =
            DependencyProperty.Register("IntListRegularity", typeof(AssignerRegularity),
            typeof(InvisibleIntList), new PropertyMetadata(AssignerRegularity.PerConsole));

        public static readonly RoutedEvent IntListChangedEvent = EventManager.RegisterRoutedEvent(
            "IntListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleIntList));

        /// <summary>
        /// WPF calls this only when IntList gets a different value, so adding to or removing from
        /// the current list raises no IntListChanged.
        /// </summary>
        private static void IntListPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((InvisibleIntList)source).RaiseIntListChanged();
        }

        public List<int> IntList
        {
            get
            {
                return (List<int>)GetValue(IntListProperty);
            }
            set
            {
                SetValue(IntListProperty, value);
            }
        }

        public AssignerRegularity IntListRegularity
        {
            get
            {
                return (AssignerRegularity)GetValue(IntListRegularityProperty);
            }
            set
            {
                SetValue(IntListRegularityProperty, value);
            }
        }

        public event RoutedEventHandler IntListChanged
        {
            add { AddHandler(IntListChangedEvent, value); }
            remove { RemoveHandler(IntListChangedEvent, value); }
        }

        private void RaiseIntListChanged()
        {
            RoutedEventArgs newEvent = new RoutedEventArgs(InvisibleIntList.IntListChangedEvent);

            newEvent.Source = this;
            this.RaiseEvent(newEvent);
        }
    }
}
