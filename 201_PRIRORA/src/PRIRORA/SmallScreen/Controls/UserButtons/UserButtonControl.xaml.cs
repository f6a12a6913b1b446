/*
 * A user-button control that builds its XAML layout and exposes a bindable DockingSide dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.UserButtons
{
    public partial class UserButtonControl : UserControl
    {
        /// <summary>
        /// The explicit values 0 and 1 fix each side's underlying number.
        /// </summary>
        public enum Side
        {
            Left = 0,
            Right = 1
        }

        /// <summary>
        /// Registered under the name "DockingSide" with a default of Left, so an unset control
        /// reports Left.
        /// </summary>
        public static readonly DependencyProperty DockingSideProperty =
            DependencyProperty.Register("DockingSide", typeof(Side), typeof(UserButtonControl), new UIPropertyMetadata(Side.Left));

        public UserButtonControl()
        {
            InitializeComponent();
        }

        public Side DockingSide
        {
            get { return (Side)GetValue(DockingSideProperty); }
            set { SetValue(DockingSideProperty, value); }
        }
    }
}
