/*
 * Code-behind for a plain WPF user control: the constructor only loads the XAML-defined content,
 * and the class adds no state, properties or handlers of its own.
 */
using Common;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for AutoMixMeter.xaml
    /// </summary>
    public partial class AutoMixMeter : UserControl
    {
        public AutoMixMeter()
        {
            InitializeComponent();
        }
    }
}
