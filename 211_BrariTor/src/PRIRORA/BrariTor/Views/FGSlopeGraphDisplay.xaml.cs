/*
 * A graph display view for the slope case; it only loads its XAML and adds no members.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for FGSlopeGraphDisplay.xaml
    /// </summary>
    public partial class FGSlopeGraphDisplay : GraphDisplayView
    {
        public FGSlopeGraphDisplay()
        {
            InitializeComponent();
        }
    }
}
