using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup
{
    /// <summary>
    /// Co de behind for the single port status view
    /// </summary>
    public partial class SinglePortStatusView : ContentControl
    {
        public SinglePortStatusView()
        {
            // Applies the XAML content, whose root must be a ContentControl to match this class.
            InitializeComponent();
        }
    }
}
