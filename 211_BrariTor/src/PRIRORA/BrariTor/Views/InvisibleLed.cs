using System.Windows;
using System.Windows.Data;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Hidden view of an LED function: it holds the function's lit state (LedState) and
    /// validities (OutputValid, InputValid) for the code of the view that places it, and raises
    /// LedStateChanged, OutputValidStateChanged and InputValidStateChanged when they change.
    /// </summary>
    public class InvisibleLed : AssignerControlView
    {
        public static readonly DependencyProperty LedStateProperty =
            DependencyProperty.Register("LedState", typeof(bool), typeof(InvisibleLed),
                                        new UIPropertyMetadata(false, (d, e) => ((InvisibleLed)d).Raise(LedStateChangedEvent)));

        public static readonly RoutedEvent LedStateChangedEvent = EventManager.RegisterRoutedEvent(
            "LedStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleLed));

        public static readonly RoutedEvent OutputValidStateChangedEvent = EventManager.RegisterRoutedEvent(
            "OutputValidStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleLed));

        public static readonly RoutedEvent InputValidStateChangedEvent = EventManager.RegisterRoutedEvent(
            "InputValidStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InvisibleLed));

        public InvisibleLed()
        {
            DataContext = new LedAssignerControlViewModel();
            MakeInvisible();
            SetDefaultAssignerControlViewModelBindings();
            SetBinding(LedStateProperty, "BoolLedState", BindingMode.OneWay);
        }

        /// <summary>Whether the function lights the LED.</summary>
        public bool LedState
        {
            get { return (bool)GetValue(LedStateProperty); }
            set { SetValue(LedStateProperty, value); }
        }

        public event RoutedEventHandler LedStateChanged
        {
            add { AddHandler(LedStateChangedEvent, value); }
            remove { RemoveHandler(LedStateChangedEvent, value); }
        }

        public event RoutedEventHandler OutputValidStateChanged
        {
            add { AddHandler(OutputValidStateChangedEvent, value); }
            remove { RemoveHandler(OutputValidStateChangedEvent, value); }
        }

        public event RoutedEventHandler InputValidStateChanged
        {
            add { AddHandler(InputValidStateChangedEvent, value); }
            remove { RemoveHandler(InputValidStateChangedEvent, value); }
        }

        protected override void OnOutputValidChanged(OutputValidity validity)
        {
            Raise(OutputValidStateChangedEvent);
        }

        protected override void OnInputValidChanged(InputValidity validity)
        {
            Raise(InputValidStateChangedEvent);
        }

        private void Raise(RoutedEvent routedEvent)
        {
            RaiseEvent(new RoutedEventArgs(routedEvent, this));
        }
    }
}
