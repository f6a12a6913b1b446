/*
 * Code-behind for a user control whose content and behaviour are defined entirely in its XAML; the
 * constructor only loads it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for FxRenamableDisplay.xaml
    /// </summary>
    public partial class FxRenamableDisplay : UserControl
    {
        public FxRenamableDisplay()
        {
            InitializeComponent();
        }
    }
}
