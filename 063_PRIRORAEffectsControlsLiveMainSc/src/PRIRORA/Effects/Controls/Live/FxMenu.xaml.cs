/*
 * Code-behind for a menu control: the constructor only loads the XAML content, so its layout and
 * behavior are defined in markup.
 */
using PRIRORA.ScreenAssignerContracts;
using PRIRORA.WpfCustomControls;
using System.Windows.Media.Animation;
using Effects.ViewModels.Helper;
using PRIRORA.Effects.Controls.Live.BaseClasses;
using PRIRORA.Effects.Controls.Live.MainScreen;
using PRIRORA.Effects.ViewModels.Helper;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live
{
    /// <summary>
    /// Interaction logic for FxMenu.xaml
    /// </summary>
    public partial class FxMenu : UserControl
    {
        public FxMenu()
        {
            // Loads the XAML-defined elements; named elements are unavailable until this runs.
            InitializeComponent();
        }
    }
}
