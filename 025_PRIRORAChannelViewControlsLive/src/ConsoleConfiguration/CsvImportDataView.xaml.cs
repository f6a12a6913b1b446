/*
 * Code-behind for a user control that only loads its XAML-defined content and keeps no logic or
 * state of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for CsvImportDataView.xaml
    /// </summary>
    public partial class CsvImportDataView : UserControl
    {
        public CsvImportDataView()
        {
            InitializeComponent();
        }
    }
}
