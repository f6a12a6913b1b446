/*
 * A WPF user control whose code-behind does nothing beyond building its XAML-defined content when
 * constructed.
 */
using OverviewScreen.Activity;
using OverviewScreen.Activity.Factory;
using OverviewScreen.Constants;
using OverviewScreen.Interface;
using OverviewScreen.Util;
using OverviewScreen.ViewModel;
using System.Windows;
using System.Windows.Controls;
using static OverviewScreen.Interface.AssignViewController;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewMeterView.xaml
    /// </summary>
    public partial class ActivityFactoryMethodTree : UserControl
    {
        public ActivityFactoryMethodTree()
        {
            // Loads the control's compiled XAML markup and connects its named elements, so it must
            // run before any of those elements are used.
            InitializeComponent();
        }
    }
}
