/*
 * A table control with a bindable SetIn flag, which defaults to false. It shows or hides itself to
 * follow the state of an LED element declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for MasterDetailsTable.xaml
    /// </summary>
    public partial class MasterDetailsTable : UserControl
    {

        public static readonly DependencyProperty SetInProperty = DependencyProperty.Register("SetIn", typeof(bool),
            typeof(MasterDetailsTable), new UIPropertyMetadata(false));
        public bool SetIn
        {
            get => (bool) GetValue(SetInProperty);
            set => SetValue(SetInProperty, value);
        }

        public MasterDetailsTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the table's layout space reserved while the LED is
        /// off.
        /// </summary>
        private void InvisibleLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            Visibility = m_visibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
