/*
 * Code-behind for an Image subclass; the constructor only loads its XAML definition.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
   public partial class XLightPortIconView : Image
   {
      public XLightPortIconView()
      {
         InitializeComponent();
      }
   }
}
