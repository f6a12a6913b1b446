/*
 * Indicator control with two bindable states: a boolean LED state and an OutputValidity state.
 * Each state has a property-changed callback that raises its own bubbling routed event, with this
 * control as the source. Ancestors can therefore react to either change without holding a
 * reference to the control. A new LedAssignerControlViewModel is set as the DataContext before the
 * XAML loads.
 */
namespace PRIRORA.BrariTor.Views
{
    using System.Windows;
    using GUIFramework.Assigner;
    using System.Windows.Controls;
    using NetworkTypes;
    using UIFramework.Assigner;

    public partial class PathColorBar : AssignerControlView
    {
        public PathColorBar()
        {
            this.DataContext = new LedAssignerControlViewModel();
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false, so the LedStateChanged event fires only after a real change from that
        /// default. WPF does not invoke the callback when the new value equals the old one.
        /// </summary>
        public static readonly DependencyProperty LedStateProperty = DependencyProperty.Register(
                    "LedState", typeof(bool), typeof(PathColorBar),
                    new UIPropertyMetadata(false, LedStatePropertyChanged));

        /// <summary>
        /// Starts as OutputValidity.GrayedOut; any change in value raises
        /// OutputValidityStateChanged.
        /// </summary>
        public static readonly DependencyProperty OutputValidityStateProperty = DependencyProperty.Register(
                "OutputValidityState", typeof(OutputValidity), typeof(PathColorBar),
                new UIPropertyMetadata(OutputValidity.GrayedOut, OnOutputValidityStatePropertyChanged));

        /// <summary>
        /// Bubble routing sends the event from this control up through its ancestors, so a
        /// container can handle changes from many bars in one place.
        /// </summary>
        public static readonly RoutedEvent LedStateChangedEvent =
            EventManager.RegisterRoutedEvent(
                "LedStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PathColorBar));

        public static readonly RoutedEvent OutputValidityStateChangedEvent =
            EventManager.RegisterRoutedEvent(
                "OutputValidityStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PathColorBar));

        /// <summary>
        /// This is a static callback shared by all instances, so it casts the source back to the
        /// instance whose property changed and raises the event there.
        /// </summary>
        private static void LedStatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var monitorOutLedDisplay = (PathColorBar)source;
            monitorOutLedDisplay.RaiseLedStateChangedEvent();
        }

        public bool LedState
        {
            get { return (bool)GetValue(LedStateProperty); }
            set { SetValue(LedStateProperty, value); }
        }

        /// <summary>
        /// This follows the same pattern as the LED callback, applied to the validity property.
        /// </summary>
        private static void OnOutputValidityStatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var monitorOutLedDisplay = (PathColorBar)source;
            monitorOutLedDisplay.RaiseOutputValidityStateChangedEvent();
        }

        public OutputValidity OutputValidityState
        {
            get { return (OutputValidity)GetValue(OutputValidityStateProperty); }
            set { SetValue(OutputValidityStateProperty, value); }
        }

        public event RoutedEventHandler LedStateChanged
        {
            add { AddHandler(LedStateChangedEvent, value); }
            remove { RemoveHandler(LedStateChangedEvent, value); }
        }

        /// <summary>
        /// The event arguments carry only the event identity; handlers must read LedState from the
        /// source to learn the new value.
        /// </summary>
        private void RaiseLedStateChangedEvent()
        {
            RoutedEventArgs newEventArgs =
                new RoutedEventArgs(LedStateChangedEvent);

            // The source is set explicitly so that handlers higher in the tree see this bar as the
            // origin.
            newEventArgs.Source = this;

            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler OutputValidityStateChanged
        {
            add { AddHandler(OutputValidityStateChangedEvent, value); }
            remove { RemoveHandler(OutputValidityStateChangedEvent, value); }
        }

        private void RaiseOutputValidityStateChangedEvent()
        {
            RoutedEventArgs newEventArgs =
                new RoutedEventArgs(OutputValidityStateChangedEvent);

            newEventArgs.Source = this;
            RaiseEvent(newEventArgs);
        }

    }
}
