using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using PRIRORA.NetworkTypes;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// Presents a pop-out window below the place it stands in: IsPresentingPopout opens and closes
    /// it, and its views size and shift it. The window hosts the invoker's Content.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class PopoutWindowInvoker : FrameworkElement
    {
        public static readonly DependencyProperty IsPresentingPopoutProperty =
            DependencyProperty.Register(nameof(IsPresentingPopout), typeof(bool), typeof(PopoutWindowInvoker),
                                        new PropertyMetadata(false, OnIsPresentingPopoutChanged));

        private readonly PopoutWindow popoutWindow = new PopoutWindow();
        private readonly Popup popup;

        public PopoutWindowInvoker()
        {
            popup = new Popup
            {
                Child = popoutWindow,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = true
            };
        }

        public bool IsPresentingPopout
        {
            get { return (bool)GetValue(IsPresentingPopoutProperty); }
            set { SetValue(IsPresentingPopoutProperty, value); }
        }

        /// <summary>
        /// What the pop-out window shows.
        /// </summary>
        public object Content
        {
            get { return popoutWindow.Content; }
            set { popoutWindow.Content = value; }
        }

        /// <summary>
        /// Raised with the new state each time the window is presented or withdrawn.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> IsPresentingPopoutChanged;

        /// <summary>
        /// Sets the window's height and its offset from its place below the invoker.
        /// </summary>
        public void SetPopoutWindowHeightAndOffset(double height, double horizontalOffset, double verticalOffset)
        {
            popoutWindow.Height = height;
            popup.HorizontalOffset = horizontalOffset;
            popup.VerticalOffset = verticalOffset;
        }

        private static void OnIsPresentingPopoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var invoker = (PopoutWindowInvoker)d;
            bool isPresenting = (bool)e.NewValue;
            invoker.popup.IsOpen = isPresenting;
            invoker.IsPresentingPopoutChanged?.Invoke(invoker, BoolValueEventArgs.GetBoolValueEventArgs(isPresenting));
        }
    }
}
