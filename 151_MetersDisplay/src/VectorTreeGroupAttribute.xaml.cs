using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GUIUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using static PRIRORA.GUIUtils.Win32API;
using static PRIRORA.NetworkTypes.AssignerFunctionLocation;

namespace MetersDisplay
{
	/// <summary>
	/// Main window for the MetersDisplay application.
	/// </summary>
	public partial class VectorTreeGroupAttribute
	{
		#region TraceSources
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");
		#endregion // TraceSources

		private readonly AssignerVariable<IntPtr> m_windowHandle;
		private readonly AssignerVariable<bool> m_masterMeterVisibleVariable;
		private AssignerVariable<bool> m_fpLoaded;

		public VectorTreeGroupAttribute()
		{
			this.InitializeComponent();

			// Both variables are created in the constructor so the handle slot and the visibility
			// callback exist before the window is loaded.
			m_windowHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", Local);
			m_masterMeterVisibleVariable = new AssignerVariable<bool>("MasterMeterVisible", Local);
			m_masterMeterVisibleVariable.OnValueChanged += this.OnMasterMeterVisibleChanged;
		}

		public void RemoveDrive()
		{
			// The front-panel variable is only created here, so the window is never shown before
			// this is called.
			m_fpLoaded = new AssignerVariable<bool>("FPLoaded", Local);
			m_fpLoaded.OnValueChanged += this.OnFrontPanelLoadedChanged;
		}

#region EventHandlers
		private void OnFrontPanelLoadedChanged(string variableName, bool isLoaded)
		{
			if (isLoaded)
			{
				// Show is queued on the dispatcher because the value-changed callback may arrive
				// on another thread; a false value never hides the window again.
				this.Dispatcher.BeginInvoke(new Action(Show), null);
			}
		}

		/// <summary>
		/// Called when a key is pressed.
		/// </summary>
		/// <param name="e">Data describing the key that was pressed.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Ignore Alt+F4.
			if( e.Key == Key.System && e.SystemKey == Key.F4 )
			{
				// Marking the key handled stops the window from closing on Alt+F4; other system
				// keys still pass through.
				e.Handled = true;
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Called when <see cref="Window.Loaded"/> is received.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">Additional information describing the event.</param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The handle is only valid once the window is loaded, which is why this runs in Loaded
			// rather than in the constructor.
			var hwnd = new WindowInteropHelper(this).Handle;

			// Hide window by default.
			ShowWindow(hwnd, (int)ShowWindowCommands.Hide);

			// Set the property with our window handle.
			m_windowHandle.Value = hwnd;
		}

		/// <summary>
		/// Called when the user touches the main screen.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">Additional information describing the event.</param>
		private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			// Touch does not activate the window by itself, so the first touch brings it to the
			// foreground.
			Activate();
		}

		#endregion // EventHandlers

#region Callbacks - Main Thread
		/// <summary>
		/// Callback for when the <see cref="m_masterMeterVisibleVariable" /> value changes.
		/// </summary>
		private void OnMasterMeterVisibleChanged(string variableName, bool isVisible)
		{
			SetMasterMeterVisible setter = new SetMasterMeterVisible();
			setter.window = this;
			setter.isVisible = isVisible;
			setter.variableName = variableName;

			// Post the update of the UI to the dispatcher thread.
			if (this.CheckAccess())
			{
				// On the UI thread the change is applied directly, with any exception caught and
				// logged through the trace source.
				TopLevelExceptionHandling.Invoke<Visibility>(setter.ApplyVisibility, s_trace, null);
			}
			else
			{
				// Off the UI thread the same handler is re-entered on the dispatcher, where
				// CheckAccess then succeeds and the direct branch runs.
				this.Dispatcher.Invoke(new Action(setter.Repost));
			}
		}

		/// <summary>
		/// Captures the arguments so the update can be re-posted to the UI thread without a
		/// closure.
		/// </summary>
		private sealed class SetMasterMeterVisible
		{
			public VectorTreeGroupAttribute window;

			public bool isVisible;

			public string variableName;

			internal Visibility ApplyVisibility()
			{
				// A hidden meter is collapsed rather than hidden, so it takes no layout space.
				return window.mMetersGrid.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
			}

			internal void Repost()
			{
				window.OnMasterMeterVisibleChanged(variableName, isVisible);
			}
		}
	}
#endregion // Callbacks - Main Thread
}
