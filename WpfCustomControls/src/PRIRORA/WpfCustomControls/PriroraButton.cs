using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' button. It carries a checked state of its own, which its styles show and its
    /// handlers set and read; a click does not change it.
    /// </summary>
    public class PriroraButton : Button
    {
        public static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register(nameof(Checked), typeof(bool), typeof(PriroraButton),
                                        new FrameworkPropertyMetadata(false,
                                            (d, e) => ((PriroraButton)d).OnCheckedChanged(e)));

        public static readonly RoutedEvent CheckedChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(CheckedChanged), RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(PriroraButton));

        /// <summary>
        /// Raised by a second press that follows the first within the system's double click time
        /// (a touch's promoted press counts); the screens that place the buttons handle it as a
        /// double tap.
        /// </summary>
        public static readonly RoutedEvent DoubleTapEvent =
            EventManager.RegisterRoutedEvent(nameof(DoubleTap), RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(PriroraButton));

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public static readonly DependencyProperty MainColourProperty =
            DependencyProperty.Register(nameof(MainColour), typeof(LedColourType), typeof(PriroraButton),
                                        new FrameworkPropertyMetadata(LedColourType.NotSet));

        /// <summary>
        /// The LED colour the button's style lights it with.
        /// </summary>
        public LedColourType MainColour
        {
            get { return (LedColourType)GetValue(MainColourProperty); }
            set { SetValue(MainColourProperty, value); }
        }

        /// <summary>
        /// Raised on each change of Checked; its handlers open or close what the state shows.
        /// </summary>
        public event RoutedEventHandler CheckedChanged
        {
            add { AddHandler(CheckedChangedEvent, value); }
            remove { RemoveHandler(CheckedChangedEvent, value); }
        }

        public event RoutedEventHandler DoubleTap
        {
            add { AddHandler(DoubleTapEvent, value); }
            remove { RemoveHandler(DoubleTapEvent, value); }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (e.ClickCount == 2)
            {
                RaiseEvent(new RoutedEventArgs(DoubleTapEvent, this));
            }
        }

        /// <summary>
        /// Called on each change of Checked; derived buttons open or close what the state shows.
        /// The base raises CheckedChanged.
        /// </summary>
        protected virtual void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            RaiseEvent(new RoutedEventArgs(CheckedChangedEvent, this));
        }
    }
}
