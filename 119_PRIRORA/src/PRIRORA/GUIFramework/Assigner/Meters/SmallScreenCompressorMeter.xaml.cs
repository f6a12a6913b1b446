/*
 * Code-behind for a user control that only loads its XAML layout and adds no logic of its own.
 */
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for SmallScreenCompressorMeter.xaml
    /// </summary>
    public partial class SmallScreenCompressorMeter : UserControl
    {
        public SmallScreenCompressorMeter()
        {
            InitializeComponent();
        }
    }
}
