/*
 * Code-behind for a headered content control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
   public partial class PortPairView : HeaderedContentControl
   {
      public PortPairView()
      {
         InitializeComponent();
      }
   }
}
