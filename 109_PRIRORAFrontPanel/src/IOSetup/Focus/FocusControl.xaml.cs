/*
 * A ContentControl subclass whose code-behind only calls InitializeComponent to load its markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Focus
{
    public partial class FocusControl : ContentControl
    {
        public FocusControl()
        {
            InitializeComponent();
        }       
    }
}
