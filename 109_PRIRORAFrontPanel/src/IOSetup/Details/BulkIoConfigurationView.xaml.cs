/*
 * Code-behind for a headered content control whose content is defined in XAML; the constructor
 * only loads that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   public partial class BulkIoConfigurationView : HeaderedContentControl
   {
      public BulkIoConfigurationView()
      {
         InitializeComponent();
      }
   }
}
