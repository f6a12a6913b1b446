/*
 * Loads the panel's XAML and ties the LFE fader scale to the detailed LFE control, which must
 * implement IFaderControl.
 */
using System.Windows.Controls;
using PRIRORA.GUIUtils;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for PanDetailsControl.xaml
    /// </summary>
    public partial class PanDetailsControl : UserControl
    {
        public PanDetailsControl()
        {
            InitializeComponent();

            LfeFaderScale.AssociatedFader = (IFaderControl) DetailedLfeControl;
        }
    }
}
