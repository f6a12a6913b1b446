/*
 * Ties the small-screen window's visibility to the presence of the Internal2 screen.
 * TryShowAppWindow shows the window at once if that screen exists or hiding is turned off, and
 * then subscribes to screen changes. Later adds or removes of Internal2 show or hide the window,
 * but only while HideWindowWhenScreenNotFound is set. Visibility changes run on the window's
 * thread, directly or through the dispatcher, wrapped in top-level exception handling. Key presses
 * judged invalid are swallowed before base handling.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using PRIRORA.SmallScreen.Controls;
using PRIRORA.GUICommon;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;

namespace PRIRORA.SmallScreen
{
    public partial class SmallScreenWindow
    {
        public SmallScreenWindow()
        {
            InitializeComponent();

            // pin the height for retail.
            if (UtilsLib.ProcessUtil.BuildType == "Retail")
            {
                // In Retail builds the height is fixed at 480 device-independent units, whatever
                // the XAML sets.
                Height = 480d;
            }
        }

        private static readonly SeverityTraceSource s_trace = new("SmallScreenWindow", SourceLevels.Information);

        public void TryShowAppWindow()
        {
            bool hasScreenType = ScreenConfiguration.Instance.HasScreenType(ScreenID.Internal2);
            // For example, if the screen is missing and hiding is on, the window is not shown now,
            // but the subscription below still lets a later Add show it.
            if (hasScreenType || !ProcessUtil.HideWindowWhenScreenNotFound)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "Showing the small screen because: has Internal 2 screen: {0}, hiding windows when screen not detected: {1}", hasScreenType, ProcessUtil.HideWindowWhenScreenNotFound);
                Show();
            }

            // Subscribes whatever the outcome above. A second call adds the handler twice.
            ScreenConfiguration.Instance.OnScreenChanged += OnScreenChanged;
        }

        private void OnScreenChanged(ScreenSettings screenSettings, ScreenOperation screenOperation)
        {
            // Changes to other screens are ignored, and with hiding off the window keeps whatever
            // visibility it has.
            if (screenSettings.Id != ScreenID.Internal2 || !ProcessUtil.HideWindowWhenScreenNotFound)
            {
                return;
            }

            // The wrapper sends any exception from the visibility change to this trace source.
            Action updateVisibility = TopLevelExceptionHandling.Wrap(UpdateVisibility, s_trace);
            // On the window's own thread the change runs directly. Otherwise Dispatcher.Invoke
            // marshals it there and waits for it to finish.
            if(CheckAccess())
            {
                updateVisibility.Invoke();
                return;
            }
            Dispatcher.Invoke(updateVisibility);
            return;

            void UpdateVisibility()
            {
                // Only Add and Remove change visibility, and any other operation leaves the window
                // as it is.
                switch (screenOperation)
                {
                    case ScreenOperation.Add:
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Showing the small screen because screen was added");
                        Show();
                        break;
                    case ScreenOperation.Remove:
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Hiding the small screen because screen was removed");
                        Hide();
                        break;
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (KeyPressedChecker.KeyIsInvalid(e))
            {
                // Marking the event handled stops the base class and further routing from acting
                // on the rejected key.
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
