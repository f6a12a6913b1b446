/*
 * Code-behind for a keyboard variant whose OK button raises the base class's input-accepted event.
 */
using System.Windows;
using System.Windows.Media.Animation;


namespace PRIRORA.VirtualKeyboard
{
    public partial class SpecialKeyboard : KeyboardBase
    {
        #region Constructors

        public SpecialKeyboard()
        {
            // Loads the paired XAML markup for this control.
            InitializeComponent();
        }

        #endregion

        #region Eventhandlers

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseInputAcceptedEvent();
        }
        #endregion
    }
}
