/*
 * User control whose attribute tells designers that its TextBoxStyle property takes a style
 * targeting PriroraTextBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    [StyleTypedProperty(Property = "TextBoxStyle", StyleTargetType = typeof(WpfCustomControls.PriroraTextBox))]
    public partial class UpDownTextView : UserControl
    {
        public UpDownTextView()
        {
            InitializeComponent();
        }
    }
}
