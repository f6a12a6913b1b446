using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   /// <summary>
   /// Interaction logic for RensaviaIOPairView.xaml
   /// </summary>
   public partial class RensaviaIOPairView : UserControl
   {
      /// <summary>
      /// This code-behind adds nothing beyond loading the XAML tree.
      /// </summary>
      public RensaviaIOPairView()
      {
         InitializeComponent();
      }
   }
}
