/*
 * Holds a grid cell's state as boolean dependency properties, all false by default, so styles,
 * triggers and bindings can read and set them. Four of them (IsRouted, AnyIsRouted, ChangePending
 * and IsSelected) have change callbacks that raise a matching bubbling routed event from the cell.
 * An ancestor element can therefore react to a change in any cell with one handler instead of
 * subscribing to each cell. The other properties only carry state and raise nothing. Each CLR
 * setter calls SetValue only when the new value differs from the current one.
 */
using PRIRORA.ChannelView.Controls.Common;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.MelleNor.ViewModels.Live;

namespace PRIRORA.MelleNor.Controls.Live
{
    /// <summary>
    /// A Control with no rendering code of its own, so how it looks depends on the template applied
    /// to it.
    /// </summary>
    public class XyDataGridCell : Control
    {
        public XyDataGridCell()
        {
        }

        /// <summary>
        /// WPF calls OnIsRoutedChanged only when the effective value really changes, so setting the
        /// same value again, by code or binding, raises no event.
        /// </summary>
        public static readonly DependencyProperty IsRoutedProperty = DependencyProperty.Register(
            nameof(IsRouted), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false, OnIsRoutedChanged));

        public bool IsRouted
        {
            get
            {
                return (bool) GetValue(IsRoutedProperty);
            }
            set
            {
                // Comparing first means an equal value stores no local value, so a value from a
                // style or trigger stays in effect. XAML and bindings call SetValue directly and
                // bypass this check.
                if (IsRouted != value)
                {
                    SetValue(IsRoutedProperty, value);
                }
            }
        }

        /// <summary>
        /// Handlers attached with += or in XAML go through AddHandler onto the element's routed
        /// handler list instead of a delegate field.
        /// </summary>
        public event RoutedEventHandler IsRoutedChanged
        {
            add { AddHandler(IsRoutedChangedEvent, value); }
            remove { RemoveHandler(IsRoutedChangedEvent, value); }
        }

        /// <summary>
        /// With Bubble, the event starts at this cell and travels up the visual tree until a
        /// handler marks it handled. The registered name ends in Event, unlike the CLR event
        /// IsRoutedChanged.
        /// </summary>
        public static readonly RoutedEvent IsRoutedChangedEvent =
            EventManager.RegisterRoutedEvent("IsRoutedChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XyDataGridCell));

        /// <summary>
        /// The sender is the cell whose value changed; the cast holds because only XyDataGridCell
        /// registers this property. The args carry neither the old nor the new value, so handlers
        /// read IsRouted from the source.
        /// </summary>
        private static void OnIsRoutedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs d)
        {
            RoutedEvent evt = IsRoutedChangedEvent;
            if (evt != null)
            {
                ((XyDataGridCell)sender).RaiseEvent(new RoutedEventArgs(evt));
            }
        }

        /// <summary>
        /// IsRestricted has no change callback, so a change raises no event, and anything depending
        /// on it has to watch the property itself.
        /// </summary>
        public static readonly DependencyProperty IsRestrictedProperty = DependencyProperty.Register(
                    nameof(IsRestricted), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));
        public bool IsRestricted
        {
            get
            {
                return (bool)GetValue(IsRestrictedProperty);
            }
            set
            {
                if (IsRestricted != value)
                {
                    SetValue(IsRestrictedProperty, value);
                }
            }
        }

        /// <summary>
        /// AnyIsRouted and IsRouted are set independently, each raising its own event, and nothing
        /// in the cell keeps them consistent.
        /// </summary>
        public static readonly DependencyProperty AnyIsRoutedProperty = DependencyProperty.Register(
             nameof(AnyIsRouted), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false, OnAnyIsRoutedChanged));

        public bool AnyIsRouted
        {
            get
            {
                return (bool)GetValue(AnyIsRoutedProperty);
            }
            set
            {
                if (AnyIsRouted != value)
                {
                    SetValue(AnyIsRoutedProperty, value);
                }
            }
        }

        public event RoutedEventHandler AnyIsRoutedChanged
        {
            add { AddHandler(AnyIsRoutedChangedEvent, value); }
            remove { RemoveHandler(AnyIsRoutedChangedEvent, value); }
        }

        public static readonly RoutedEvent AnyIsRoutedChangedEvent =
            EventManager.RegisterRoutedEvent("AnyIsRoutedChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XyDataGridCell));

        /// <summary>
        /// An ancestor handling several of these events in one method can tell them apart by
        /// RoutedEventArgs.RoutedEvent.
        /// </summary>
        private static void OnAnyIsRoutedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs d)
        {
            RoutedEvent evt = AnyIsRoutedChangedEvent;
            if (evt != null)
            {
                ((XyDataGridCell)sender).RaiseEvent(new RoutedEventArgs(evt));
            }
        }

        public static readonly DependencyProperty RoutedAvailableProperty = DependencyProperty.Register(
                         nameof(RoutedAvailable), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));

        /// <summary>
        /// RoutedAvailable is plain state; nothing ties it to IsRouted, so any combination of the
        /// two can occur.
        /// </summary>
        public bool RoutedAvailable
        {
            get
            {
                return (bool)GetValue(RoutedAvailableProperty);
            }
            set
            {
                if (RoutedAvailable != value)
                {
                    SetValue(RoutedAvailableProperty, value);
                }
            }
        }

        /// <summary>
        /// ChangePending raises its own bubbling event, so an ancestor learns when any cell gains
        /// or loses a pending change.
        /// </summary>
        public static readonly DependencyProperty ChangePendingProperty = DependencyProperty.Register(
                         nameof(ChangePending), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false, OnChangePendingChanged));
        public bool ChangePending
        {
            get
            {
                return (bool)GetValue(ChangePendingProperty);
            }
            set
            {
                if (ChangePending != value)
                {
                    SetValue(ChangePendingProperty, value);
                }
            }
        }
        public event RoutedEventHandler ChangePendingChanged
        {
            add { AddHandler(ChangePendingChangedEvent, value); }
            remove { RemoveHandler(ChangePendingChangedEvent, value); }
        }

        public static readonly RoutedEvent ChangePendingChangedEvent =
            EventManager.RegisterRoutedEvent("ChangePendingChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XyDataGridCell));

        private static void OnChangePendingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs d)
        {
            RoutedEvent evt = ChangePendingChangedEvent;
            if (evt != null)
            {
                ((XyDataGridCell)sender).RaiseEvent(new RoutedEventArgs(evt));
            }
        }

        /// <summary>
        /// RouteWillBeUnmadeByNewRoute raises nothing, and the cell does not link it to IsRouted or
        /// ChangePending.
        /// </summary>
        public static readonly DependencyProperty RouteWillBeUnmadeByNewRouteProperty = DependencyProperty.Register(
                                nameof(RouteWillBeUnmadeByNewRoute), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));
        public bool RouteWillBeUnmadeByNewRoute
        {
            get
            {
                return (bool)GetValue(RouteWillBeUnmadeByNewRouteProperty);
            }
            set
            {
                if (RouteWillBeUnmadeByNewRoute != value)
                {
                    SetValue(RouteWillBeUnmadeByNewRouteProperty, value);
                }
            }
        }

        /// <summary>
        /// The name is a string literal rather than nameof, so renaming the Active property would
        /// not update this registration and the two would drift apart.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register(
                         "Active", typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));

        public bool Active
        {
            get
            {
                return (bool)GetValue(ActiveProperty);
            }
            set
            {
                if (Active != value)
                {
                    SetValue(ActiveProperty, value);
                }
            }
        }


        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
                                nameof(IsSelected), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false, OnIsSelectedChanged));

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                if (IsSelected != value)
                {
                    SetValue(IsSelectedProperty, value);
                }
            }
        }
        public event RoutedEventHandler IsSelectedChanged
        {
            add { AddHandler(IsSelectedChangedEvent, value); }
            remove { RemoveHandler(IsSelectedChangedEvent, value); }
        }

        public static readonly RoutedEvent IsSelectedChangedEvent =
            EventManager.RegisterRoutedEvent("IsSelectedChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XyDataGridCell));

        private static void OnIsSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs d)
        {
            RoutedEvent evt = IsSelectedChangedEvent;
            if (evt != null)
            {
                ((XyDataGridCell)sender).RaiseEvent(new RoutedEventArgs(evt));
            }
        }

        /// <summary>
        /// ColumnIsSelected and RowIsSelected raise no event when they change, unlike IsSelected.
        /// </summary>
        public static readonly DependencyProperty ColumnIsSelectedProperty = DependencyProperty.Register(
                         "ColumnIsSelected", typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));
        public bool ColumnIsSelected
        {
            get
            {
                return (bool)GetValue(ColumnIsSelectedProperty);
            }
            set
            {
                if (ColumnIsSelected != value)
                {
                    SetValue(ColumnIsSelectedProperty, value);
                }
            }
        }

        public static readonly DependencyProperty RowIsSelectedProperty = DependencyProperty.Register(
                         "RowIsSelected", typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));

        /// <summary>
        /// Indicates whether the row this cell is in is selected
        /// </summary>
        public bool RowIsSelected
        {
            get
            {
                return (bool)GetValue(RowIsSelectedProperty);
            }
            set
            {
                if (RowIsSelected != value)
                {
                    SetValue(RowIsSelectedProperty, value);
                }
            }
        }

        /// <summary>
        /// This flag and OneToOneRangeRouteAvailable are separate, and nothing makes them
        /// exclusive, so both can be true at once.
        /// </summary>
        public static readonly DependencyProperty SingleSourceRangeRouteAvailableProperty = DependencyProperty.Register(
                         nameof(SingleSourceRangeRouteAvailable), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));

        public bool SingleSourceRangeRouteAvailable
        {
            get
            {
                return (bool)GetValue(SingleSourceRangeRouteAvailableProperty);
            }
            set
            {
                if (SingleSourceRangeRouteAvailable != value)
                {
                    SetValue(SingleSourceRangeRouteAvailableProperty, value);
                }
            }
        }

        public static readonly DependencyProperty OneToOneRangeRouteAvailableProperty = DependencyProperty.Register(
                                 nameof(OneToOneRangeRouteAvailable), typeof(bool), typeof(XyDataGridCell), new PropertyMetadata(false));

        public bool OneToOneRangeRouteAvailable
        {
            get
            {
                return (bool)GetValue(OneToOneRangeRouteAvailableProperty);
            }
            set
            {
                if (OneToOneRangeRouteAvailable != value)
                {
                    SetValue(OneToOneRangeRouteAvailableProperty, value);
                }
            }
        }

    }
}
