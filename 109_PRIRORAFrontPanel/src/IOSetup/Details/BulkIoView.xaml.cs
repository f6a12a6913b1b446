using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   /// <summary>
   /// Interaction logic for BulkIoView.xaml
   /// </summary>
   public partial class BulkIoView : UserControl
   {
      /// <summary>
      /// This code-behind only builds the tree declared in XAML.
      /// </summary>
      public BulkIoView()
      {
         InitializeComponent();
      }
   }
}
