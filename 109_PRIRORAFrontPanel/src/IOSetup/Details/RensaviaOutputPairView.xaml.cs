using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   /// <summary>
   /// Interaction logic for RensaviaOutputPairView.xaml
   /// </summary>
   public partial class RensaviaOutputPairView : UserControl
   {
      /// <summary>
      /// This code-behind adds nothing beyond loading the XAML tree.
      /// </summary>
      public RensaviaOutputPairView()
      {
         InitializeComponent();
      }
   }
}
