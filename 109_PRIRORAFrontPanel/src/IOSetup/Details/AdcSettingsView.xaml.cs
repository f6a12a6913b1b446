/*
 * Code-behind for a WPF user control whose layout lives in XAML; the constructor only loads it.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   public partial class AdcSettingsView : UserControl
   {
      public AdcSettingsView()
      {
         InitializeComponent();
      }
   }
}
