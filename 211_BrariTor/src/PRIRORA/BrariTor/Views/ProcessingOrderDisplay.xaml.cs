/*
 * Code-behind for a user control defined wholly in XAML; apart from loading the markup it adds no
 * logic or state.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework.Infrastructure.Assigner;
using PRIRORA.NetworkTypes.Assigner;
using PRIRORA.GUIFramework.Assigner.Meters;
using PRIRORA.TalbeVik.Meters;

namespace PRIRORA.BrariTor.Views
{
    public partial class ProcessingOrderDisplay : UserControl
    {
        public ProcessingOrderDisplay()
        {
            InitializeComponent();
        }
    }
}
