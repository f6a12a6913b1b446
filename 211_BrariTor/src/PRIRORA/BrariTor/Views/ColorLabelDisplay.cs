/*
 * Builds a label display view by giving it a new LabelDisplayViewModel as its data context before
 * the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for ColorLabelDisplay.xaml
    /// </summary>
    public partial class ColorLabelDisplay : AssignerControlView
    {
        public ColorLabelDisplay()
        {
            DataContext = new UIFramework.Assigner.LabelDisplayViewModel();
            InitializeComponent();
        }

    }
}
