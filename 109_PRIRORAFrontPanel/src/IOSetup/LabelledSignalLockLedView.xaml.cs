/*
 * Code-behind for a labelled signal lock indicator; the constructor only loads its XAML.
 */
namespace PRIRORA.FrontPanel.IOSetup
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LabelledSignalLockLedView.xaml
    /// </summary>
    public partial class LabelledSignalLockLedView : UserControl
    {
        public LabelledSignalLockLedView()
        {
            this.InitializeComponent();
        }
    }
}
