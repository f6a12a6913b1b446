/*
 * Code-behind for a WPF user control defined in XAML; the constructor only loads that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   public partial class RensaviaOutputPairSettingsView : UserControl
   {
      public RensaviaOutputPairSettingsView()
      {
         InitializeComponent();
      }
   }
}
