/*
 * Code-behind for a WPF user control defined in XAML; its constructor only loads that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.ElementFocus
{
   public partial class RensaviaOutputPairConfigurationView : UserControl
   {
      public RensaviaOutputPairConfigurationView()
      {
         InitializeComponent();
      }
   }
}
