/*
 * UserControl column whose visuals are all declared in XAML; the constructor only calls
 * InitializeComponent to load them.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for GroupedMadiBufferCardColumnView.xaml
    /// </summary>
    public partial class GroupedMadiBufferCardColumnView : UserControl
    {
        public GroupedMadiBufferCardColumnView()
        {
            InitializeComponent();
        }
    }
}
