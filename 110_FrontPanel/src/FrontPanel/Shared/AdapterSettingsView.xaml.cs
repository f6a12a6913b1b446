/*
 * Code-behind for a WPF user control whose only logic is building its markup-defined content when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;
using NetworkDatabase;
using ViewModel;
using NetworkTypes;
using PRIRORA.GUIFramework;
using FrontPanel.Shared.ViewModels;
using System.Windows.Threading;
using AssignerGroups;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for AdapterSettingsView.xaml
    /// </summary>
    public partial class BitmapTokenRegistryTree : UserControl
    {
        public BitmapTokenRegistryTree()
        {
            // Creates the elements declared in the XAML, so named parts from the markup are only
            // usable after this call.
            InitializeComponent();
        }
    }
}
