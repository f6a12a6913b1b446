/*
 * Code-behind for a WPF user control that only loads its XAML-defined content, with no logic,
 * state or event handling here.
 */
using System.Windows.Controls;
using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.ViewModel;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for AuxAndStemDetailsControl.xaml
    /// </summary>
    public partial class AuxAndStemDetailsControl : System.Windows.Controls.UserControl
    {
        public AuxAndStemDetailsControl()
        {
            InitializeComponent();
        }
    }
}
