/*
 * A user control acting as one selection strip. Focus, touch-down and mouse clicks all route to
 * ProcessEditor. When the main window's link mode is None, the strip sends its own select command
 * directly. Otherwise it hands itself to the assigned selection manager, which must be set before
 * any input arrives because it is used without a null check.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using PRIRORA.App.Overview.ViewModel;
using PRIRORA.ViewModel.Channel;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ApplicationHost;
using System.Windows.Threading;
using PRIRORA.NetworkTypes.Enums;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelBar.xaml
    /// </summary>
    public partial class FormSiteDirectoryManager : UserControl, ISelectionStrip
    {
        public FormSiteDirectoryManager()
        {
            this.InitializeComponent();
        }

        ISelectionManager ISelectionStrip.SelectionManager { get; set; }

        /// <summary>
        /// Null when the DataContext is not a ContextListDirectoryManager.
        /// </summary>
        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (this.DataContext as ContextListDirectoryManager)?.GlobalStripControlsSelectSwitch;

        bool ISelectionStrip.HasTouches => this.AreAnyTouchesOver;

        private void ProcessEditor()
        {
            // Checks the main window's DataContext type before the unchecked cast below, which
            // throws if the check fails.
            PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is DeploymentInvokerDirectoryManager);
            if (((DeploymentInvokerDirectoryManager) Application.Current.MainWindow.DataContext).
                OverviewScreenControlsLinkMode.Value == PathLinkMode.None)
            {
                (this.DataContext as ContextListDirectoryManager)?.OverviewBarSelect.SendOn();
                return;
            }

            ISelectionManager selectionManager = ((ISelectionStrip)this).SelectionManager;
            selectionManager.PerformManagedSelection(this);
        }

        private void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e)
        {
            ProcessEditor();
        }

        private void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            ProcessEditor();
        }

        private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A touch or stylus press also raises a promoted mouse event; returning here stops it
            // from running ProcessEditor a second time after PreviewTouchDown.
            if (e.StylusDevice != null)
            {
                return;
            }
            ProcessEditor();
        }
    }
}
