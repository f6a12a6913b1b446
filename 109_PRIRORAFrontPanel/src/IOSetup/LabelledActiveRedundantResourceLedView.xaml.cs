/*
 * Code-behind for a labelled active/redundant resource indicator; all content comes from the XAML
 * loaded in the constructor.
 */
namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LabelledActiveRedundantResourceLedView.xaml
    /// </summary>
    public partial class LabelledActiveRedundantResourceLedView : UserControl
    {
        public LabelledActiveRedundantResourceLedView()
        {
            this.InitializeComponent();
        }
    }
}
