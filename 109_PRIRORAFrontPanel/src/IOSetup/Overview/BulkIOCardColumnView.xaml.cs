/*
 * UserControl column view whose layout lives in XAML; the constructor only loads that markup.
 */
using System.Windows.Controls;


namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for BulkIOCardColumnView.xaml
    /// </summary>
    public partial class BulkIOCardColumnView : UserControl
    {
        public BulkIOCardColumnView()
        {
            InitializeComponent();
        }
    }
}
