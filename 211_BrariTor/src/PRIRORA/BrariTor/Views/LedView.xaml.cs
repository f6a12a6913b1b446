/*
 * An LED indicator control with a bindable on/off state and a colour. Any change to LedState,
 * whether through a binding or the setter, raises the bubbling LedStateChanged routed event, so
 * parent elements can react without subscribing to each LED.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BrariTor.Views
{
    public class LedView : UserControl
    {
        /// <summary>
        /// The change callback links this property to the routed event; WPF calls it only when the
        /// value actually changes, not for the initial default of false.
        /// </summary>
        public static readonly DependencyProperty LedStateProperty =
            DependencyProperty.Register("LedState", typeof(bool), typeof(LedView), new UIPropertyMetadata(false, LedStatePropertyChanged));

        /// <summary>
        /// Defaults to LedColourType.Red and has no callback, so a colour change raises no event.
        /// </summary>
        public static readonly DependencyProperty LedColourProperty =
            DependencyProperty.Register("LedColour", typeof(LedColourType), typeof(LedView), new UIPropertyMetadata(LedColourType.Red));

        public static readonly RoutedEvent LedStateChangedEvent =
            EventManager.RegisterRoutedEvent("LedStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LedView));

        private static void LedStatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((LedView)source).RaiseLedStateChanged();
        }

        public bool LedState
        {
            get { return (bool)GetValue(LedStateProperty); }
            set { SetValue(LedStateProperty, value); }
        }

        public LedColourType LedColour
        {
            get { return (LedColourType)GetValue(LedColourProperty); }
            set { SetValue(LedColourProperty, value); }
        }


        public event RoutedEventHandler LedStateChanged
        {
            add { AddHandler(LedStateChangedEvent, value); }
            remove { RemoveHandler(LedStateChangedEvent, value); }
        }

        public LedView()
        {
        }

        void RaiseLedStateChanged()
        {
            RaiseEvent(new RoutedEventArgs(LedStateChangedEvent)
            {
                Source = this,
            });
        }
    }
}
