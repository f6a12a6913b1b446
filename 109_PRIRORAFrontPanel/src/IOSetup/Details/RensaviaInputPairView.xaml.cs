using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   /// <summary>
   /// Interaction logic for RensaviaInputPairView.xaml
   /// </summary>
   public partial class RensaviaInputPairView : UserControl
   {
      /// <summary>
      /// Named elements exist only after InitializeComponent has run.
      /// </summary>
      public RensaviaInputPairView()
      {
         InitializeComponent();
      }
   }
}
