/*
 * Connects the overview window to the shared control values and handles touch scrolling. When
 * loaded, the window publishes its native window handle to a shared variable. Once
 * WaitForFrontPanelLoaded has subscribed, a true "FPLoaded" value makes the window show itself. It
 * also serves as the selection manager: it lists the banks in BanksPanel and keeps the last
 * selected strip, which it clears when link mode turns Off. Touch drags on the grid scroll the
 * viewer, but only after the finger has moved past a threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static System.Math;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.ViewModel.Channel;
using Application = System.Windows.Application;

namespace OverviewScreen
{
    public partial class MainWindow : FrontPanelWindow, ISelectionManager
    {
        /// <summary>
        /// Receives the window's native handle in Window_Loaded.
        /// </summary>
        private AssignerVariable<IntPtr> _overviewHandle;
        /// <summary>
        /// Stays null until WaitForFrontPanelLoaded runs, so the window is only shown automatically
        /// after that call.
        /// </summary>
        private AssignerVariable<bool> _frontPanelLoaded;

        /// <summary>
        /// Stays null until the first touch down, so TouchMove does nothing before then.
        /// </summary>
        private TouchPoint _touchStartPoint;
        /// <summary>
        /// Scroll offset captured at touch down; it is not reset when scrolling starts, so the
        /// scroll continues from where the content was when the finger landed.
        /// </summary>
        private double _touchStartOffset;
        private bool _isTouchScrolling;
        private ISelectionStrip _lastSelectedStrip;

        public MainWindow()
        {
            InitializeComponent();
            _overviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", PRIRORA.NetworkTypes.AssignerFunctionLocation.QueryControl);
            this.ConfigureManagedStrips();
        }

        /// <summary>
        /// Only children of BanksPanel that implement ISelectionBank count as banks; the query runs
        /// again each time it is enumerated, so added or removed banks are picked up.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            get { return BanksPanel.Children.OfType<ISelectionBank>(); }
        }

        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get { return _lastSelectedStrip; }
            set { _lastSelectedStrip = value; }
        }

        public void WaitForFrontPanelLoaded()
        {
            _frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", PRIRORA.NetworkTypes.AssignerFunctionLocation.QueryControl);
            _frontPanelLoaded.OnValueChanged += FrontPanelLoaded_ValueChanged;
        }

        /// <summary>
        /// A false value is ignored, so the window never hides here. BeginInvoke queues Show on the
        /// window's dispatcher without blocking, so it runs on the UI thread whichever thread
        /// raises the event.
        /// </summary>
        private void FrontPanelLoaded_ValueChanged(string name, bool loaded)
        {
            if (!loaded) return;
            Dispatcher.BeginInvoke(new Action(Show));
        }

        /// <summary>
        /// The native handle exists by the Loaded event; writing it to the shared variable makes it
        /// available under "OverviewHandle".
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            _overviewHandle.Value = handle;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Arrange to clear all selection if link mode gets turned off
            if (DataContext is DriveLoaderConditionSet overviewScreenControls)
                overviewScreenControls.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
        }

        /// <summary>
        /// Worked example: touch down at Y=300 with offset 100. Moving to Y=270 gives move=30,
        /// which is over 20, so scrolling starts and the start point becomes 270. Moving on to
        /// Y=260 gives 10+100=110 as the offset. Dragging upward (smaller Y) scrolls the content
        /// further down.
        /// </summary>
        private void OverviewGridTouchMove(object sender, TouchEventArgs e)
        {
            if (this._touchStartPoint != null)
            {
                var move = this._touchStartPoint.Position.Y - e.GetTouchPoint(this).Position.Y;

                if (!this._isTouchScrolling)
                {
                    if (Abs(move) > 20)
                    {
                        this._isTouchScrolling = true;
                        this._touchStartPoint = e.GetTouchPoint(this);
                    }
                }
                else
                {
                    move += this._touchStartOffset;
                    this.OverviewScrollViewer.ScrollToVerticalOffset(move);
                }
            }
        }

        /// <summary>
        /// Each new touch restarts the 20-unit dead zone, so a short tap never scrolls.
        /// </summary>
        private void OverviewGridTouchDown(object sender, TouchEventArgs e)
        {
            this._touchStartOffset = this.OverviewScrollViewer.ContentVerticalOffset;
            this._touchStartPoint = e.GetTouchPoint(this);
            this._isTouchScrolling = false;
        }

        /// <summary>
        /// Only the Off mode clears the last selected strip; changes between other modes keep the
        /// selection.
        /// </summary>
        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            if (DataContext is DriveLoaderConditionSet overviewScreenControls)
            {
                if (overviewScreenControls.OverviewScreenControlsLinkMode.Value == PathLinkMode.Off)
                {
                    ((ISelectionManager)this).LastSelectedStrip = null;
                }
            }
        }
    }
}
