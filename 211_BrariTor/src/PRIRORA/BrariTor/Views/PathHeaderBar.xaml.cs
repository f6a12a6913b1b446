/*
 * Builds a header bar view on a new LedAssignerControlViewModel and exposes two dependency
 * properties, LedState and OutputValidityState. Each property raises its own bubbling routed event
 * when its value changes, so containing elements can react to it. The event args carry only the
 * source element, and handlers read the new value from the property itself.
 */
using System.Windows;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for PathHeaderBar.xaml
    /// </summary>
    public partial class PathHeaderBar : AssignerControlView
    {
        public PathHeaderBar()
        {
            DataContext = new LedAssignerControlViewModel();
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// Starts as false, and the default value raises no LedStateChanged event.
        /// </summary>
        public static readonly DependencyProperty LedStateProperty =
            DependencyProperty.Register("LedState", typeof(bool), typeof(PathHeaderBar),
            new UIPropertyMetadata(false, LedStatePropertyChanged));

        /// <summary>
        /// Starts as OutputValidity.NotAvailable, and no event fires until a different value is
        /// stored.
        /// </summary>
        public static readonly DependencyProperty OutputValidityStateProperty =
            DependencyProperty.Register("OutputValidityState", typeof(OutputValidity), typeof(PathHeaderBar),
            new UIPropertyMetadata(OutputValidity.NotAvailable, OnOutputValidityStatePropertyChanged));

        public static readonly RoutedEvent LedStateChangedEvent =
            EventManager.RegisterRoutedEvent("LedStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PathHeaderBar));

        public static readonly RoutedEvent OutputValidityStateChangedEvent =
            EventManager.RegisterRoutedEvent("OutputValidityStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PathHeaderBar));

        /// <summary>
        /// WPF calls this only when the stored value really differs, so writing the same LED state
        /// again does not raise LedStateChanged.
        /// </summary>
        private static void LedStatePropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((PathHeaderBar)source).RaiseLedStateChangedEvent();
        }

        #endregion

        #region Public Properties

        public bool LedState
        {
            get { return (bool)GetValue(LedStateProperty); }
            set { SetValue(LedStateProperty, value); }
        }

        /// <summary>
        /// Forwards each real change of OutputValidityState to its routed event, in the same way as
        /// the LED state.
        /// </summary>
        private static void OnOutputValidityStatePropertyChanged(
            DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            ((PathHeaderBar)source).RaiseOutputValidityStateChangedEvent();
        }

        public OutputValidity OutputValidityState
        {
            get { return (OutputValidity)GetValue(OutputValidityStateProperty); }
            set { SetValue(OutputValidityStateProperty, value); }
        }

        #endregion

        #region Routed Events

        public event RoutedEventHandler LedStateChanged
        {
            add { AddHandler(LedStateChangedEvent, value); }
            remove { RemoveHandler(LedStateChangedEvent, value); }
        }

        #endregion

        #region LedStateChanged Raising

        private void RaiseLedStateChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(LedStateChangedEvent)
            {
                Source = this
            };
            // The event bubbles up from this bar, so any parent with a handler for LedStateChanged
            // receives it.
            RaiseEvent(args);
        }

        #endregion

        #region OutputValidityStateChanged Event

        public event RoutedEventHandler OutputValidityStateChanged
        {
            add { AddHandler(OutputValidityStateChangedEvent, value); }
            remove { RemoveHandler(OutputValidityStateChangedEvent, value); }
        }

        #endregion
        #region OutputValidityStateChanged Raising

        private void RaiseOutputValidityStateChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(OutputValidityStateChangedEvent)
            {
                Source = this
            };
            // The event bubbles from this bar in the same way, so a parent can tell which bar
            // changed from the event source.
            RaiseEvent(args);
        }

        #endregion
    }
}
