/*
 * Code-behind for a DeviceView-derived control; the constructor only loads its XAML layout.
 */
namespace PRIRORA.FrontPanel.IOSetup.Details
{
   public partial class BulkIoPortView : DeviceView
   {
      public BulkIoPortView()
      {
         InitializeComponent();            
      }
   }
}
