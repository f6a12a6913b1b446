/*
 * Manages a panel's menu open/closed state, opens or brings forward a help browser process, and
 * switches the view model to the channel view when a tile is called to a screen. The MenuExpanded
 * dependency property is the shared state: the menu button toggles it, page buttons clear it, and
 * each change raises the bubbling MenuExpansionChanged event for ancestors to handle. The
 * constructor subscribes to a static LayerManager event, and the handler queues its work on the
 * Dispatcher before reading the DataContext.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GUIUtils;
using PRIRORA.Severity;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.SetupMenu.Controls.Live
{
    public partial class ScreenSelectorPanel
    {
        /// <summary>
        /// Shared by all instances; in this class only the help-launch failure path writes to it.
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ScreenSelectorPanel");

        /// <summary>
        /// Defaults to false, so the menu starts collapsed; WPF runs the callback only when the
        /// value actually changes.
        /// </summary>
        public static readonly DependencyProperty MenuExpandedProperty =
            DependencyProperty.Register("MenuExpanded", typeof(bool), typeof(ScreenSelectorPanel),
                new UIPropertyMetadata(false, OnMenuExpandedPropertyChanged));

        /// <summary>
        /// Bubble routing lets any ancestor element handle the event.
        /// </summary>
        public static readonly RoutedEvent MenuExpansionChangedEvent =
            EventManager.RegisterRoutedEvent("MenuExpansionChanged",
                RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ScreenSelectorPanel));

        private static void OnMenuExpandedPropertyChanged(object source, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and gets the owner untyped, so the type check guards the
            // cast.
            if (source is ScreenSelectorPanel)
            {
                (source as ScreenSelectorPanel).RaiseMenuExpansionChangedEvent();
            }
        }
        public bool MenuExpanded
        {
            get { return (bool)GetValue(MenuExpandedProperty); }
            set { SetValue(MenuExpandedProperty, value); }
        }

        public event RoutedEventHandler MenuExpansionChanged
        {
            add { AddHandler(MenuExpansionChangedEvent, value); }
            remove { RemoveHandler(MenuExpansionChangedEvent, value); }
        }

        public void RaiseMenuExpansionChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(MenuExpansionChangedEvent);
            // Handlers see the open/close button as the origin, not the panel.
            args.Source = OpenCloseButton;
            RaiseEvent(args);
        }

        public ScreenSelectorPanel()
        {
            InitializeComponent();
            // Each panel instance adds its own handler to this static event.
            LayerManager.ActualTileCalledToScreen +=SelectChannelView;
        }

        private void MenuButton_OnClick(object sender, RoutedEventArgs e)
        {
            MenuExpanded = !MenuExpanded;
        }

        private void PageButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Collapses the menu even if it is already closed; setting false again raises no
            // second change event.
            MenuExpanded = false;
        }

        private void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help executable is expected in the same directory as the running
                // application.
                string helpPath = Path.Combine(ProcessUtil.ExecutableDirectory, "HelpBrowser.exe");

                // Matches by process name without the .exe extension, so a running copy is reused
                // instead of starting a second one.
                Process[] processes = Process.GetProcessesByName("HelpBrowser");
                if (processes == null || processes.Length == 0)
                {
                    Process.Start(helpPath);
                }
                else
                {
                    // Finds the running instance's top-level window by its title and shows it.
                    int hWnd = Win32API.FindWindow(null, "HelpWindow");
                    Win32API.ShowWindow(hWnd, 1);
                }

            }
            catch (Exception ex)
            {
                // Launch or lookup errors are logged and swallowed, so the click handler never
                // throws.
                s_trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
            }
        }

        /// <summary>
        /// Show the Channel view
        /// </summary>
        public void SelectChannelView()
        {
            // Queues the switch at Render priority on the UI thread instead of running it within
            // the event call.
            Dispatcher.BeginInvoke(new Action(ShowActivator), DispatcherPriority.Render);
        }

        private void ShowActivator()
        {
            // Get the Screen view model from the data context, and if it is not null,
            // change the state of the page
            ScreenPageMenuViewModel vm = DataContext as ScreenPageMenuViewModel;

            // If the DataContext is missing or of another type, nothing happens.
            if (vm != null)
            {
                vm.SwitchToChannelView();
            }
        }


    }
}
