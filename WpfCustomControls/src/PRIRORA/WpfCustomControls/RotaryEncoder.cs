using System.Windows;
using PRIRORA.NetworkTypes;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A rotary encoder's knob with its LED ring: LedColour is the colour its function lights the
    /// ring with. Each change raises LedColourChanged, which bubbles to the views that hold the
    /// encoder and is attached there in XAML (109's function panel follows it in its title).
    /// </summary>
    public class RotaryEncoder : DragRangeControl
    {
        public static readonly DependencyProperty LedColourProperty =
            DependencyProperty.Register(nameof(LedColour), typeof(LedColourType), typeof(RotaryEncoder),
                                        new FrameworkPropertyMetadata(LedColourType.NotSet,
                                            (d, e) => ((RotaryEncoder)d).RaiseEvent(new RoutedEventArgs(LedColourChangedEvent, d))));

        public static readonly RoutedEvent LedColourChangedEvent =
            EventManager.RegisterRoutedEvent("LedColourChanged", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(RotaryEncoder));

        public LedColourType LedColour
        {
            get { return (LedColourType)GetValue(LedColourProperty); }
            set { SetValue(LedColourProperty, value); }
        }

        public static void AddLedColourChangedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).AddHandler(LedColourChangedEvent, handler);
        }

        public static void RemoveLedColourChangedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(LedColourChangedEvent, handler);
        }
    }
}
