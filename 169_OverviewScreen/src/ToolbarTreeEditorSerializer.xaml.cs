/*
 * Code-behind for the overview window, which holds a bank panel of selectable strips inside a
 * scroll viewer. On load it publishes its native window handle through the OverviewHandle assigner
 * variable. Once BuildView has run, a true FPLoaded value shows the window. A vertical touch drag
 * on the grid scrolls the viewer after a small threshold. When the link mode on the data context
 * turns Global, the last selected strip is cleared.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.ViewModel.Channel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace OverviewScreen {
    public partial class ToolbarTreeEditorSerializer : FrontPanelWindow, ISelectionManager {
        #region Private Data

        /// <summary>
        /// Created in the constructor, but it gets a value only in Window_Loaded.
        /// </summary>
        private AssignerVariable<IntPtr> overviewHandle;
        /// <summary>
        /// Null until BuildView runs, so front-panel loaded changes before then are not observed.
        /// </summary>
        private AssignerVariable<bool> frontPanelLoaded;

        /// <summary>
        /// touchStart is null until the first touch down, so moves before that are ignored.
        /// isScrolling stays false until a drag passes the threshold.
        /// </summary>
        private TouchPoint touchStart;
        private double startOffset;
        private bool isScrolling;
        private ISelectionStrip lastSelectedStrip;

        #endregion Private Data

        public ToolbarTreeEditorSerializer() {
          InitializeComponent();
          overviewHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.Surface);

              this.ConfigureManagedStrips();
        }

        #region ISelectionManager Implementation
        /// <summary>
        /// OfType is deferred, so each enumeration sees the bank panel's current children.
        /// </summary>
        System.Collections.Generic.IEnumerable<ISelectionBank> ISelectionManager.Banks { get { return BankPanel.Children.OfType<ISelectionBank>(); } }
        ISelectionStrip ISelectionManager.LastSelectedStrip { get { return lastSelectedStrip; } set { lastSelectedStrip = value; } }
        #endregion ISelectionManager Implementation 

        public void BuildView() {
            frontPanelLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.Surface);
            frontPanelLoaded.OnValueChanged += OnFrontPanelLoaded;
        }

        /// <summary>
        /// Show is queued on the window's dispatcher because a WPF window can only be shown from
        /// its own thread. A false value does nothing, so the window is never hidden here.
        /// </summary>
        private void OnFrontPanelLoaded(string name, bool loaded) {
            if (loaded)
                Dispatcher.BeginInvoke(new Action(Show));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // The window's native handle exists once it has loaded, so the value published here is
            // a real handle rather than zero.
            var handle = new WindowInteropHelper(this).Handle;
            overviewHandle.Value = handle;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var oldViewModel = e.OldValue as ReferenceInvokerEditorSerializer;
            if (oldViewModel != null)
                oldViewModel.OverviewScreenControlsLinkMode.ValueChanged -= LinkMode_ValueChanged;
            var viewModel = DataContext as ReferenceInvokerEditorSerializer;
            if (viewModel != null) {
                // This handler is removed from the previous view model, so only the current view
                // model holds a subscription.
                viewModel.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
            }
        }


        #region Touch scrolling

        /// <summary>
        /// Below 20 units of vertical movement nothing scrolls. Crossing the threshold resets
        /// touchStart, so scrolling starts from zero instead of jumping. Example: startOffset 100,
        /// touch down at Y 300, move to 270 gives delta 30, so scrolling starts from 270. A later
        /// move to 250 gives 20 + 100 = 120 as the new offset. Dragging upward raises the offset.
        /// </summary>
        private void OverviewGridTouchMove(object sender, TouchEventArgs e) {
            if (touchStart != null) {
                var delta = touchStart.Position.Y - e.GetTouchPoint(this).Position.Y;
                if (!isScrolling) {
                    if (Math.Abs(delta) > 20) {
                        isScrolling = true;
                        touchStart = e.GetTouchPoint(this);
                    }
                }
                else {
                    delta += startOffset; 
                    OverviewScrollViewer.ScrollToVerticalOffset(delta);
                }
            }
        }

        /// <summary>
        /// Captures the scroll offset and touch position at touch down, so each drag is measured
        /// from where it began.
        /// </summary>
        private void OverviewGridTouchDown(object sender, TouchEventArgs e) {
            startOffset = OverviewScrollViewer.ContentVerticalOffset;
            touchStart = e.GetTouchPoint(this);
            isScrolling = false;
        }

        #endregion Touch scrolling


        /// <summary>
        /// Only a change to Global clears the remembered strip; any other mode leaves it as it is.
        /// </summary>
        private void LinkMode_ValueChanged(object sender, EventArgs e) {
            var viewModel = DataContext as ReferenceInvokerEditorSerializer;
            if (viewModel != null && viewModel.OverviewScreenControlsLinkMode.Value == PathLinkMode.Global) {
                ((ISelectionManager) this).LastSelectedStrip = null;
            }
        }
    }
}
