/*
 * Code-behind for a WPF user control whose entire content is defined in XAML; the constructor only
 * loads that markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.ElementFocus
{
   public partial class RensaviaInputPairConfigurationView : UserControl
   {
      #region Constructors
      public RensaviaInputPairConfigurationView()
      {
         InitializeComponent();
      }
      #endregion
   }
}
