using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   /// <summary>
   /// Interaction logic for AdcView.xaml
   /// </summary>
   public partial class AdcView : UserControl
   {
      /// <summary>
      /// This code-behind adds nothing beyond loading the XAML tree.
      /// </summary>
      public AdcView()
      {
         InitializeComponent();
      }
   }
}
