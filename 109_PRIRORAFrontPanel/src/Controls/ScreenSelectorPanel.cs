/*
 * A WPF panel that tracks whether its menu is open, starts the help browser or restores its
 * window, and switches the view model to channel view whenever LayerManager raises
 * ActualTileCalledToScreen. Every change to MenuExpanded, whether from the menu button, a page
 * button or a binding, raises the bubbling MenuExpansionChanged event through the property-changed
 * callback.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.FrontPanel.ScreenPage;
using PRIRORA.Severity;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Controls
{
	public partial class ScreenSelectorPanel : UserControl
	{
		protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ScreenSelectorPanel");

		/// <summary>
		/// Defaults to false; each value change runs OnMenuExpandedPropertyChanged, which raises
		/// MenuExpansionChanged.
		/// </summary>
		public static readonly DependencyProperty MenuExpandedProperty = DependencyProperty.Register("MenuExpanded", typeof(bool), typeof(ScreenSelectorPanel), new UIPropertyMetadata((object)false, OnMenuExpandedPropertyChanged));

		public static readonly RoutedEvent MenuExpansionChangedEvent = EventManager.RegisterRoutedEvent("MenuExpansionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ScreenSelectorPanel));

		public bool MenuExpanded
		{
			get
			{
				return (bool)GetValue(MenuExpandedProperty);
			}
			set
			{
				SetValue(MenuExpandedProperty, value);
			}
		}

		public event RoutedEventHandler MenuExpansionChanged
		{
			add
			{
				AddHandler(MenuExpansionChangedEvent, value);
			}
			remove
			{
				RemoveHandler(MenuExpansionChangedEvent, value);
			}
		}

		public ScreenSelectorPanel()
		{
			InitializeComponent();
			// Hooks the static LayerManager event to this instance for its lifetime.
			GraphicsAssignerLib.LayerManager.ActualTileCalledToScreen += SelectChannelView;
		}

		private static void OnMenuExpandedPropertyChanged(object source, DependencyPropertyChangedEventArgs e)
		{
			if (source is ScreenSelectorPanel)
			{
				(source as ScreenSelectorPanel).RaiseMenuExpansionChangedEvent();
			}
		}

		public void RaiseMenuExpansionChangedEvent()
		{
			RoutedEventArgs routedEventArgs = new RoutedEventArgs(MenuExpansionChangedEvent);
			// Handlers up the tree see the menu button, not the panel, as the event source.
			routedEventArgs.Source = m_menuButton;
			RaiseEvent(routedEventArgs);
		}

		private void MenuButton_OnClick(object sender, RoutedEventArgs e)
		{
			MenuExpanded = !MenuExpanded;
		}

		private void PageButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Choosing a page always collapses the menu.
			MenuExpanded = false;
		}

		private void HelpButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Any failure, such as a missing executable, is logged as an error and not rethrown.
			try
			{
				string text = System.IO.Path.Combine(ProcessUtil.ExecutableDirectory, "HelpBrowser.exe");
				Process[] processesByName = Process.GetProcessesByName("HelpBrowser");
				// Only when no process named HelpBrowser runs is a new one started; otherwise the
				// window titled HelpWindow is restored.
				if (processesByName == null || processesByName.Length == 0)
				{
					Process.Start(text);
				}
				else
				{
					User32.ShowWindow(User32.FindWindow(null, "HelpWindow"), User32.ShowWindowCommand.SW_NORMAL);
				}
			}
			catch (Exception ex)
			{
				((TraceSource)s_trace).TraceEvent(TraceEventType.Error, 0, ex.Message);
			}
		}

		public void SelectChannelView()
		{
			((DispatcherObject)this).Dispatcher.BeginInvoke((Delegate)new Action(delegate
			{
				ScreenPageMenuViewModel screenPageMenuViewModel = base.DataContext as ScreenPageMenuViewModel;
				if (screenPageMenuViewModel != null)
				{
					screenPageMenuViewModel.SwitchToChannelView();
				}
			}), DispatcherPriority.Render, new object[0]);
		}
	}
}
