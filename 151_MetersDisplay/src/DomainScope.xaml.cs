/*
 * A user control that sets previousHandler's height to either the full ActualHeight of uriCache or
 * a third of it, tracking an expanded flag. Each touch or left-button release lights cancelCount
 * and, if an assigner control exists, sends it a push event. A second release within the system
 * double-click time counts as a double: it flips the flag when ManualToggle is set, otherwise it
 * presses queryLength. When ManualToggle is off, the auto-expand LED sets the flag instead. The
 * height is recomputed on load, on each render size change and whenever the flag changes.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.BrariTor.Views;
using PRIRORA.GUIFramework.Assigner;
using System.ComponentModel;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
    public partial class DomainScope : UserControl
    {
        /// <summary>
        /// Expanded state; it is changed only through SelectIcon, so the height is always
        /// recomputed with it.
        /// </summary>
        private bool queryID = false;
        /// <summary>
        /// Stopwatch ticks of the last touch release and, below, of the last mouse release, so each
        /// input is timed against its own previous release.
        /// </summary>
        private long activeFont = 0;
        private long sessionCache = 0;
        /// <summary>
        /// Set by a first release and cleared once a double is handled, so a third quick release
        /// starts a new pair. The touch and mouse handlers share it.
        /// </summary>
        private bool uriHandle = false;
        /// <summary>
        /// Stays null unless the load handler creates it.
        /// </summary>
        private AutoEventAssignerControl pathCache;

        public DomainScope()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false, so a double release presses queryLength and the auto-expand LED
        /// drives expansion.
        /// </summary>
        public static readonly DependencyProperty ManualToggleProperty = DependencyProperty.Register("ManualToggle", typeof(bool), typeof(DomainScope), new UIPropertyMetadata(false));

        private int propStoreSet = 0;

        public int TouchedPathIndex
        {
            get
            {
                return propStoreSet;
            }
            set
            {
                propStoreSet = value;
            }
        }

        public bool Expanded
        {
            get
            {
                return queryID;
            }
        }

        public bool ManualToggle
        {
            get { return (bool)GetValue(ManualToggleProperty); }
            set { SetValue(ManualToggleProperty, value); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ShowDatabase();
        }

        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            ToggleDevice();

            // For example, a 500 ms double-click time and a Frequency of 10,000,000 gives a
            // 5,000,000-tick window. Multiplying before dividing by 1000 avoids integer
            // truncation.
            if (uriHandle && Stopwatch.GetTimestamp() - activeFont < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                uriHandle = false;
                ExtractTextFile();
            }
            else
            {
                uriHandle = true;
            }

            // This is stamped after the check, so the next release is measured from this one.
            activeFont = Stopwatch.GetTimestamp();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ToggleDevice();

            if (uriHandle && Stopwatch.GetTimestamp() - sessionCache < Stopwatch.Frequency * Win32API.GetDoubleClickTime() / 1000)
            {
                uriHandle = false;
                ExtractTextFile();
            }
            else
            {
                uriHandle = true;
            }

            sessionCache = Stopwatch.GetTimestamp();
        }

        public void ExtractTextFile()
        {
            if (ManualToggle)
            {
                SelectIcon(!queryID);
            }
            else
            {
                queryLength.Press();
            }
        }

        public void SelectIcon(bool queryID)
        {
            // Skips the height update when the state is unchanged.
            if (this.queryID !=queryID)
            {
                this.queryID =queryID;
                ShowDatabase();
            }
        }

        private void ShowDatabase()
        {
            if (queryID)
            {
                // If uriCache is 300 high, this gives 300 expanded and 100 collapsed.
                previousHandler.Height = uriCache.ActualHeight;
            }
            else
            {
                previousHandler.Height = uriCache.ActualHeight / 3.0;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowDatabase();

            // be sure this is not running in the visual studio designer.
            if (!DesignerProperties.GetIsInDesignMode(this) && 1 <= TouchedPathIndex && TouchedPathIndex <= 12)
            {
                // An index outside 1 to 12 leaves pathCache null, so ToggleDevice sends nothing.
                pathCache = new AutoEventAssignerControl("TouchedMeterCtrl", AssignerRegularity.PATH, 0, 0);
                Assigner.TheAssigner.AssignByName(pathCache, "StripHighlight", AssignerRegularity.BUTTON, TouchedPathIndex, 1, AssignerFunctionLocation.ENGINE);
            }
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the element's layout space, unlike Collapsed.
            previousHandler.Visibility = cancelList.LedState ? Visibility.Visible : Visibility.Hidden;
        }

        private void m_AutoExpandLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // In manual mode the LED is ignored, and only double releases change expansion.
            if (!ManualToggle)
            {
                SelectIcon(syncObjectDisposed.LedState);
            }
        }

        private void ToggleDevice()
        {
            // This runs on every release, single or double.
            cancelCount.On();

            if (pathCache != null)
            {
                // send the switch whether assigner registered or not. If not
                // registered this will not effect the assigner itself.
                pathCache.Send(new SwitchValueEventArgs(SwitchEventType.PUSH));
            }
        }
    }
}
