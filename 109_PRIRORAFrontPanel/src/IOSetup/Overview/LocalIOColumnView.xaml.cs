/*
 * UserControl column whose whole layout sits in XAML; the constructor only calls
 * InitializeComponent to load it.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Overview
{
    /// <summary>
    /// Interaction logic for LocalIOColumnView.xaml
    /// </summary>
    public partial class LocalIOColumnView : UserControl
    {
        public LocalIOColumnView()
        {
            InitializeComponent();
        }
    }
}
