/*
 * WPF user control whose constructor just calls InitializeComponent to build the content declared
 * in its XAML.
 */
using PRIRORA.Effects.ViewModels.Common;
using PRIRORA.GUIFramework.Assigner.Meters;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    public partial class UsageLevelControl : UserControl
    {
        public UsageLevelControl()
        {
            InitializeComponent();
        }
    }
}
