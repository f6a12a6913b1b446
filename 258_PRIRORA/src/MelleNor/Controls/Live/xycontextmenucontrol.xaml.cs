/*
 * Code-behind for a user control whose constructor only loads the content defined in its XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace PRIRORA.MelleNor.Controls.Live
{
    /// <summary>
    /// Interaction logic for XyContextMenuControl.xaml
    /// </summary>
    public partial class XyContextMenuControl : UserControl
    {
        public XyContextMenuControl()
        {
            InitializeComponent();
        }
    }
}
