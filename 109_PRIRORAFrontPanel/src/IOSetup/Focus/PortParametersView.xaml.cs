/*
 * Code-behind for a content control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
   public partial class PortParametersView : ContentControl
   {
      public PortParametersView()
      {
         InitializeComponent();
      }
   }
}
