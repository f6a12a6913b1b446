/*
 * WPF user control code-behind whose constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace FrontPanel.Shared
{
    public partial class TemplateDictionaryRegistryTree : UserControl
    {
        public TemplateDictionaryRegistryTree()
        {
            InitializeComponent();
        }
    }
}
