/*
 * Code-behind for a WPF user control defined in XAML; the constructor only loads that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.ElementFocus
{
   public partial class DacConfigurationView : UserControl
   {
      public DacConfigurationView()
      {
         InitializeComponent();
      }
   }
}
