/*
 * InteropHatching is a user control with one bool dependency property, AlignTextToTop, that can be
 * set from XAML or code.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls
{
    /// <summary>
    /// Interaction logic for InteropHatching.xaml
    /// </summary>
    public partial class InteropHatching : UserControl
    {
        /// <summary>
        /// It defaults to false and has no change callback, so setting it only stores the value.
        /// </summary>
        public static readonly DependencyProperty AlignTextToTopProperty = DependencyProperty.Register(
            "AlignTextToTop",
            typeof(bool),
            typeof(InteropHatching),
            new PropertyMetadata(false));

        public bool AlignTextToTop
        {
            get => (bool)GetValue(AlignTextToTopProperty);
            set => SetValue(AlignTextToTopProperty, value);
        }

        public InteropHatching()
        {
            InitializeComponent();
        }
    }
}
