/*
 * Code-behind for the overview screen's front-panel window. When the window loads it publishes its
 * native handle through an assigner variable. Once GenerateStub has created the "FPLoaded"
 * variable, the window shows itself when that variable becomes true. It implements
 * ISelectionManager over the bank controls in its panel, clearing the last selected strip when the
 * link mode turns OFF. Its touch handlers turn vertical drags into scrolling of the bank list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GUICommon;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIConfig;
using OverviewScreen;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Channel;
using ITrackedView=PRIRORA.GUIUtils.ITrackedView;

namespace OverviewScreen
{
    public partial class ImageStreamDatabaseEditor : FrontPanelWindow, ISelectionManager
    {
        /// <summary>
        /// Published at the front-panel location and filled in by Window_Loaded.
        /// </summary>
        private AssignerVariable<IntPtr> windowHandle;
        /// <summary>
        /// Stays null until GenerateStub runs, so the window will not show itself before then.
        /// </summary>
        private AssignerVariable<bool> loaded;
        private TouchPoint lastTouchPosition;
        private double initialScrollPosition;
        /// <summary>
        /// Becomes true once a drag passes the threshold; after that every move scrolls.
        /// </summary>
        private bool deltaYImmutable;
        private ISelectionStrip lastSelectedStrip;

        public ImageStreamDatabaseEditor()
        {
            InitializeComponent();
            windowHandle = new AssignerVariable<IntPtr>("OverviewHandle", AssignerFunctionLocation.FrontPanel);
            ((ISelectionManager) this).ConfigureManagedStrips();
        }

        /// <summary>
        /// Computed on each enumeration from the panel's current children, so banks added or
        /// removed later are picked up.
        /// </summary>
        IEnumerable<ISelectionBank> ISelectionManager.Banks
        {
            get { return overviewBanksPanel.Children.OfType<ISelectionBank>(); }
        }

        ISelectionStrip ISelectionManager.LastSelectedStrip
        {
            get { return lastSelectedStrip; }
            set { lastSelectedStrip = value; }
        }

        public void GenerateStub()
        {
            loaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.FrontPanel);
            loaded.OnValueChanged += InsertToolbar;
        }

        /// <summary>
        /// Show is queued on the window's dispatcher. A false value is ignored, so the window never
        /// hides itself here.
        /// </summary>
        private void InsertToolbar(string id, bool value)
        {
            if (value)
            {
                Dispatcher.BeginInvoke(new Action(Show));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The Win32 handle exists by the time Loaded fires.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            windowHandle.Value = handle;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProcessProviderDatabaseEditor dataContext = DataContext as ProcessProviderDatabaseEditor;
            if (dataContext != null)
            {
                dataContext.OverviewScreenControlsLinkMode.ValueChanged += LinkMode_ValueChanged;
            }
        }

        /// <summary>
        /// Only the Y movement counts. The first move past 20 pixels locks scrolling and resets the
        /// reference point, so the threshold distance is not scrolled. For example, with touch down
        /// at Y 500 and offset 100, a move to 470 (delta 30) locks. A later move to 450 then
        /// scrolls to 20 + 100 = 120.
        /// </summary>
        void OverviewGridTouchMove(object sender, TouchEventArgs e)
        {
            if (lastTouchPosition != null)
            {
                //Disable horizontal selection
                double deltaPosition = lastTouchPosition.Position.Y - e.GetTouchPoint(this).Position.Y;
                if (!deltaYImmutable)
                {
                    if (Math.Abs(deltaPosition) > 20)
                    {
                        deltaYImmutable = true;
                        lastTouchPosition = e.GetTouchPoint(this);
                    }
                }
                else
                {
                    deltaPosition += initialScrollPosition;
                    overviewBanksScrollViewer.ScrollToVerticalOffset(deltaPosition);
                }
            }
        }

        /// <summary>
        /// Captures the starting offset and point and clears the lock, so each new touch must pass
        /// the threshold again.
        /// </summary>
        void OverviewGridTouchDown(object sender, TouchEventArgs e)
        {
            initialScrollPosition = overviewBanksScrollViewer.ContentVerticalOffset;
            lastTouchPosition = e.GetTouchPoint(this);
            deltaYImmutable = false;
        }

        /// <summary>
        /// Turning the link mode OFF forgets the last selected strip.
        /// </summary>
        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            ProcessProviderDatabaseEditor dataContext = DataContext as ProcessProviderDatabaseEditor;
            if (dataContext != null && dataContext.OverviewScreenControlsLinkMode.Value == PathLinkMode.OFF)
            {
                ((ISelectionManager) this).LastSelectedStrip = null;
            }
        }
    }
}
