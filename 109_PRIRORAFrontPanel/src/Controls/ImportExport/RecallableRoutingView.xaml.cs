/*
 * Code-behind for the recallable routing user control. Its only work is loading the control's XAML
 * layout through InitializeComponent when the control is constructed.
 */
#region using

using System.ComponentModel.Composition;
using System.Windows;
using PRIRORA.Executors;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.ViewModels;
using PRIRORA.ViewModels.Live;
using PRIRORA.ViewModels.Notifications;
using PRIRORA.ViewModels.Routing;
using PRIRORA.WpfCustomControls;
using System.Windows.Controls;

#endregion

namespace PRIRORA.FrontPanel.Controls.ImportExport
{
    /// <summary>
    /// Interaction logic for RecallableRoutingView.xaml
    /// </summary>
    public partial class RecallableRoutingView : UserControl
    {
        public RecallableRoutingView()
        {
            InitializeComponent();
        }
    }
}
