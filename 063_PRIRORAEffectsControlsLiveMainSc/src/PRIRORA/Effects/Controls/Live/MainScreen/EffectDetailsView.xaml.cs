/*
 * Code-behind for the effect details view; all of its content comes from XAML, which is loaded
 * when the constructor runs.
 */
using PRIRORA.WpfCustomControls;
using System.Windows.Media.Animation;
using Effects.ViewModels;
using PRIRORA.Effects.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen
{
    /// <summary>
    /// Interaction logic for EffectDetailsView.xaml
    /// </summary>
    public partial class EffectDetailsView : UserControl
    {
        public EffectDetailsView()
        {
            // Must run first so that the elements declared in markup exist.
            InitializeComponent();
        }
    }
}
