/*
 * Code-behind for the overview window, which gives its strips touch-drag vertical scrolling and
 * acts as the ISelectionManager over the banks in bankPanel. The constructor creates an assigner
 * variable that Window_Loaded fills with the native window handle. SaveComponent creates a second
 * assigner variable and listens to it, showing the window once that variable becomes true. When
 * the view model's link mode turns Off, the remembered last-selected strip is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.UserInterface;

using PRIRORA.GUICommon;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Channel;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkTypes.Meter;


namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class DomainInfoDirectoryManager : FrontPanelWindow, ISelectionManager
    {
        private AssignerVariable<IntPtr> overviewHandle;
        /// <summary>
        /// Stays null until SaveComponent runs; the window is shown only after it reports true.
        /// </summary>
        AssignerVariable<bool> frontPanelLoaded;
        /// <summary>
        /// Set by OverviewGridTouchDown and reset once the drag passes the scroll threshold; null
        /// before the first touch.
        /// </summary>
        private TouchPoint touchStartPoint;
        double startVerticalOffset = 0;
        bool isScrolling;
        ISelectionStrip lastSelectedStrip;

        public DomainInfoDirectoryManager()
        {
            InitializeComponent();       
            overviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.GUI);
            this.ConfigureManagedStrips();
        }

        /// <summary>
        /// Re-queried on every read and covers only direct children of bankPanel that implement
        /// ISelectionBank.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks => bankPanel.Children.OfType<ISelectionBank>();

        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get { return lastSelectedStrip; }
            set { lastSelectedStrip = value; }
        }        

        public void SaveComponent()
        {
            frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.GUI);
            frontPanelLoaded.OnValueChanged += FrontPanelLoaded_OnValueChanged;
        }

        private void FrontPanelLoaded_OnValueChanged(string name, bool loaded)
        {
            if (loaded)
            {
                // BeginInvoke queues Show on the window's dispatcher, so the change callback never
                // calls it directly and does not wait for the window to appear.
                Dispatcher.BeginInvoke((Action)this.Show);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle is read in Loaded, when the window's native window already exists.
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            overviewHandle.Value = hwnd;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every DataContext change that yields a DeploymentInvokerDirectoryManager.
            if (DataContext is DeploymentInvokerDirectoryManager viewModel)
            {
                viewModel.OverviewScreenControlsLinkMode.ValueChanged += this.LinkMode_ValueChanged;
            }
        }

        private void OverviewGridTouchMove(object sender, TouchEventArgs e)
        {
            if (this.touchStartPoint != null)
            {
                // Positive when the finger has moved up from the start point, which scrolls the
                // content further down.
                double diff = this.touchStartPoint.Position.Y - e.GetTouchPoint(this).Position.Y;

                if (!this.isScrolling)
                {
                    // Movements of 20 units or less are not treated as scrolling. Resetting the
                    // start point on crossing the threshold means scrolling starts from zero
                    // rather than jumping by 20.
                    if (Math.Abs(diff) > 20)
                    {
                        this.isScrolling = true;
                        this.touchStartPoint = e.GetTouchPoint(this);
                    }
                }
                else
                {
                    // For example, an offset of 100 at touch-down and a finger moved 30 up past
                    // the reset point gives 130.
                    diff += this.startVerticalOffset;
                    scrollViewer.ScrollToVerticalOffset(diff);
                }
            }
        }

        private void OverviewGridTouchDown(object sender, TouchEventArgs e)
        {
            // Each new touch records the current offset and clears isScrolling, so a drag always
            // starts in the below-threshold state.
            this.startVerticalOffset = scrollViewer.ContentVerticalOffset;
            this.touchStartPoint = e.GetTouchPoint(this);
            this.isScrolling = false;
        }

        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            // Only the Off value clears the selection; other link modes leave LastSelectedStrip
            // unchanged.
            if (DataContext is DeploymentInvokerDirectoryManager viewModel
                && viewModel.OverviewScreenControlsLinkMode.Value == PathLinkMode.Off)
            {
                ((ISelectionManager)this).LastSelectedStrip = null;
            }
        }
    }
}
