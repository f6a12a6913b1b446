/*
 * ContentControl cell with XAML-defined appearance; its constructor solely runs
 * InitializeComponent to load the markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for InternalIOCellView.xaml
    /// </summary>
    public partial class InternalIOCellView : ContentControl
    {
        public InternalIOCellView()
        {
            InitializeComponent();
        }
    }
}
