/*
 * Code-behind for the alphanumeric layout: the constructor loads the XAML, and the OK button
 * raises KeyboardBase's input-accepted event.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Interaction logic for AlphanumericKeyboard.xaml
    /// </summary>
    public partial class AlphanumericKeyboard : KeyboardBase
    {
        public AlphanumericKeyboard()
            : base()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseInputAcceptedEvent();
        }

        internal void OnCaseStateChange(object sender, RoutedEventArgs e)
        {
        }
    }
}
