/*
 * Code-behind whose sole job is calling InitializeComponent to load the control's XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChorusVocalControl.xaml
    /// </summary>
    public partial class ChorusVocalControl : UserControl
    {
        public ChorusVocalControl()
        {
            InitializeComponent();
        }
    }
}
