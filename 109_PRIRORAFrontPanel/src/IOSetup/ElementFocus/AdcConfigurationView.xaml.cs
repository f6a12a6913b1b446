/*
 * Code-behind for a user control with two click handlers. Each handler inverts the Checked flag of
 * its own button, so every click toggles that button's state once.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.ElementFocus
{
   /// <summary>
   /// Interaction logic for AdcConfigurationView.xaml
   /// </summary>
   public partial class AdcConfigurationView : UserControl
   {
      #region Constructors
      public AdcConfigurationView()
      {
         InitializeComponent();
      }
      #endregion

      #region Methods

      private void LockButton_OnClick(object sender, RoutedEventArgs e)
      {
            // A click while true sets false, and the next click sets true again.
            LockButton.Checked = !LockButton.Checked;
      }

      private void ShowGainButton_OnClick(object sender, RoutedEventArgs e)
      {
            ShowGainButton.Checked = !ShowGainButton.Checked;
      }
      #endregion
   }
}
