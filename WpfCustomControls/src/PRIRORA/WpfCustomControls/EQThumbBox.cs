using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// A box holding the thumbs of one band of a plot. A press in the box selects it and
    /// deselects the other boxes of its panel; its thumbs tell through it that they moved.
    /// </summary>
    public class EQThumbBox : ContentControl
    {
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(EQThumbBox),
                new PropertyMetadata(false, OnSelectedChanged));

        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EQThumbBox));

        public static readonly RoutedEvent LocationChangedEvent =
            EventManager.RegisterRoutedEvent("LocationChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EQThumbBox));

        public static readonly RoutedEvent LocationChangedEndEvent =
            EventManager.RegisterRoutedEvent("LocationChangedEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EQThumbBox));

        public static readonly RoutedEvent PositionChangedEvent =
            EventManager.RegisterRoutedEvent("PositionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EQThumbBox));

        /// <summary>
        /// Set by a thumb while the mouse drags it.
        /// </summary>
        public bool MouseDragged;

        /// <summary>
        /// Set by a thumb while a pinch on the container scales it.
        /// </summary>
        public bool inPinchMode;

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// A thumb of the box was moved.
        /// </summary>
        public event RoutedEventHandler LocationChanged
        {
            add { AddHandler(LocationChangedEvent, value); }
            remove { RemoveHandler(LocationChangedEvent, value); }
        }

        /// <summary>
        /// A drag of a thumb of the box ended; the source is the thumb that was dragged.
        /// </summary>
        public event RoutedEventHandler LocationChangedEnd
        {
            add { AddHandler(LocationChangedEndEvent, value); }
            remove { RemoveHandler(LocationChangedEndEvent, value); }
        }

        /// <summary>
        /// A thumb of the box was placed from its value.
        /// </summary>
        public event RoutedEventHandler PositionChanged
        {
            add { AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }

        public void RaiseLocationChangedEvent()
        {
            RaiseEvent(new RoutedEventArgs(LocationChangedEvent, this));
        }

        public void RaiseLocationChangedEndEvent(object source)
        {
            RaiseEvent(new RoutedEventArgs(LocationChangedEndEvent, source));
        }

        public void RaisePositionChangedEvent()
        {
            RaiseEvent(new RoutedEventArgs(PositionChangedEvent, this));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Select();
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            Select();
        }

        /// <summary>
        /// Selects this box, and deselects the other boxes of the panel it stands in.
        /// </summary>
        private void Select()
        {
            var panel = Parent as Panel;
            if (panel != null)
            {
                foreach (var child in panel.Children)
                {
                    var box = child as EQThumbBox;
                    if (box != null && box != this)
                        box.Selected = false;
                }
            }
            Selected = true;
        }

        private static void OnSelectedChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var box = (EQThumbBox)source;
            box.RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, box));
        }
    }
}
