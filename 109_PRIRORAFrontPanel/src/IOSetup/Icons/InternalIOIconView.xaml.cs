using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Icons
{
    /// <summary>
    /// Interaction logic for InternalIOIconView.xaml
    /// </summary>
    public partial class InternalIOIconView : Control
    {
        public InternalIOIconView()
        {
            // Applies the markup, whose root must be a plain Control.
            InitializeComponent();
        }
    }
}
