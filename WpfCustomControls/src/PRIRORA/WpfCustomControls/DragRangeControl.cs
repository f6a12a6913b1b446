using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The knob of a control whose value is dragged over its range (the rotary encoders). Besides
    /// the drag it raises two routed events, which bubble to the view that holds it and are
    /// attached there in XAML: IsPressedChanged when the knob is pressed and let go, and
    /// DoubleClick on a double click.
    /// </summary>
    public class DragRangeControl : Thumb
    {
        public static readonly RoutedEvent DoubleClickEvent =
            EventManager.RegisterRoutedEvent("DoubleClick", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(DragRangeControl));

        public static readonly RoutedEvent IsPressedChangedEvent =
            EventManager.RegisterRoutedEvent("IsPressedChanged", RoutingStrategy.Bubble,
                                             typeof(PressEventHandler), typeof(DragRangeControl));

        public static void AddDoubleClickHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).AddHandler(DoubleClickEvent, handler);
        }

        public static void RemoveDoubleClickHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(DoubleClickEvent, handler);
        }

        public static void AddIsPressedChangedHandler(DependencyObject element, PressEventHandler handler)
        {
            ((UIElement)element).AddHandler(IsPressedChangedEvent, handler);
        }

        public static void RemoveIsPressedChangedHandler(DependencyObject element, PressEventHandler handler)
        {
            ((UIElement)element).RemoveHandler(IsPressedChangedEvent, handler);
        }

        /// <summary>
        /// The knob is pressed while it is dragged: from the press that starts the drag to its
        /// release.
        /// </summary>
        protected override void OnDraggingChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDraggingChanged(e);
            RaiseEvent(new PressEventArgs(IsPressedChangedEvent, this, IsDragging));
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            RaiseEvent(new RoutedEventArgs(DoubleClickEvent, this));
        }
    }
}
