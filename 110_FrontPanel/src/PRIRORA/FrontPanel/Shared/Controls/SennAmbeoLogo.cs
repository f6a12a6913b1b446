/*
 * Loads its markup-defined content through InitializeComponent and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    public partial class SennAmbeoLogo : UserControl
    {
        public SennAmbeoLogo()
        {
            InitializeComponent();
        }
    }
}
