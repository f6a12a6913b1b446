using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   /// <summary>
   /// Interaction logic for RensaviaIOView.xaml
   /// </summary>
   public partial class RensaviaIOView : UserControl
   {
      /// <summary>
      /// This code-behind only builds the tree declared in XAML.
      /// </summary>
      public RensaviaIOView()
      {
         InitializeComponent();
      }
   }
}
