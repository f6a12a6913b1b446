/*
 * Overview window that publishes its native handle through a Screen assigner variable on load,
 * shows itself once the FPLoaded variable turns true after RebuildAssistant, and turns vertical
 * finger drags into scroll-viewer offsets; touch-down records the start point and offset that
 * touch-move then uses.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Input;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUICommon;

#endregion

namespace OverviewScreen
{
    #region Using Directives

    using System.Windows.Controls;
    using System.Windows.Interop;

    #endregion

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class AssemblyInvokerGroupAttribute : FrontPanelWindow
    {
        private AssignerVariable<IntPtr> overviewHandle;
        private AssignerVariable<bool> frontPanelLoaded;
        private TouchPoint touchStartPoint;
        private double touchStartOffset;
        private bool isScrolling = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInvokerGroupAttribute"/> class.
        /// </summary>
        public AssemblyInvokerGroupAttribute()
        {
            this.InitializeComponent();
            this.overviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.Screen);
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true, SelectSwitchManager.SelectSwitchMode.Normal, AssignerFunctionLocation.Screen);
        }

        /// <summary>
        /// Handles the Window_Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The HWND exists only after the window has been created, so the handle is read in
            // Loaded; read in the constructor it would still be zero.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            this.overviewHandle.Value = hwnd;
        }

        public void RebuildAssistant()
        {
            this.frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.Screen);

            this.frontPanelLoaded.OnValueChanged += this.OnFrontPanelLoadedChanged;
        }

        private void OnFrontPanelLoadedChanged(string name, bool value)
        {
            // False is ignored, so the window is never hidden here; Show is queued on the window's
            // dispatcher so it runs on the window's own thread.
            if (value)
            {
                this.Dispatcher.BeginInvoke(new Action(this.Show));
            }
        }

        private void OverviewGridTouchMove(object sender, TouchEventArgs e)
        {
            if (touchStartPoint != null)
            {
                double touchy = touchStartPoint.Position.Y - e.GetTouchPoint(this).Position.Y;
                if (!isScrolling)
                {
                    // Scrolling starts only after more than 20 units of vertical travel; the start
                    // point is then reset so the view does not jump by that amount.
                    if (Math.Abs(touchy) > 20)
                    {
                        isScrolling = true;
                        touchStartPoint = e.GetTouchPoint(this);
                    }
                }
                else
                {
                    // Example: offset 100 at touch-down, start point reset at Y 300, finger now at
                    // 250: touchy is 50 + 100 = 150, so dragging up increases the offset.
                    touchy += touchStartOffset;
                    OverviewScrollViewer.ScrollToVerticalOffset(touchy);
                }
            }
        }

        private void OverviewGridTouchDown(object sender, TouchEventArgs e)
        {
            touchStartOffset = OverviewScrollViewer.ContentVerticalOffset;
            touchStartPoint = e.GetTouchPoint(this);
            isScrolling = false;
        }
    }
}
