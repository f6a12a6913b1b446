/*
 * Code-behind for the meters window, which also acts as its own strip selection manager and as
 * that manager's one selection bank. The strips are whatever children of StripGrid implement
 * ISelectionStrip. On Loaded the window hides itself and publishes its native handle through the
 * MetersPanelHandle assigner variable. It is shown again only after ChangeTemplate has been called
 * and FPLoaded then turns true. MasterMeter visibility follows the MasterMeterVisible variable,
 * and every change is moved onto the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.MultiTouchDrivers;
using Options;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Utils.NativeInterop.Win32;
using PRIRORA.ViewModel.Channel;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
	public partial class MainWindow : Window, ISelectionManager, ISelectionBank
	{
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

		private readonly AssignerVariable<IntPtr> metersPanelHandle;

		private readonly AssignerVariable<bool> masterMeterVisible;

		private AssignerVariable<bool> fpLoaded;

		private VanishMouseOnIdle vanishManager;

		private RawInputTouch multiTouchHandler;

		private ISelectionStrip mLastSelectedStrip;

		IEnumerable<ISelectionBank> ISelectionManager.Banks
		{
			get
			{
				// Yields only the window itself, so every managed strip belongs to this single
				// bank.
				ISelectionBank myBank = this;
				yield return myBank;
			}
		}

		ISelectionStrip ISelectionManager.LastSelectedStrip
		{
			get
			{
				return mLastSelectedStrip;
			}
			set
			{
				mLastSelectedStrip = value;
			}
		}

		IEnumerable<ISelectionStrip> ISelectionBank.Strips
		{
			get
			{
				// Recomputed on every read, so strips added to or removed from StripGrid later are
				// seen; children that are not ISelectionStrip are skipped.
				return ((IEnumerable)StripGrid.Children).OfType<ISelectionStrip>();
			}
		}

		public MainWindow()
		{
			// Must run first, so that StripGrid and MasterMeter exist before the handler and strip
			// setup below can touch them.
			InitializeComponent();
			metersPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle");
			masterMeterVisible = new AssignerVariable<bool>("MasterMeterVisible");
			masterMeterVisible.OnValueChanged += MasterMeterVisibleChanged;
			GuiStripSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, sendEvents: true);
			((ISelectionManager)this).ConfigureManagedStrips();
		}

		public void ChangeTemplate()
		{
			// Nothing shows the window until FPLoaded becomes true; a false value leaves it
			// hidden.
			fpLoaded = new AssignerVariable<bool>("FPLoaded");
			fpLoaded.OnValueChanged += delegate(string str, bool value)
			{
				if (value)
				{
					// The change event may arrive off the UI thread, so Show is queued on the
					// dispatcher rather than called directly.
					Dispatcher.BeginInvoke((Action)delegate
					{
						Show();
					});
				}
			};
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// A key the checker rejects is marked handled and never reaches base handling; every
			// other key passes through unchanged.
			if (PRIRORA.FrontPanel.Shared.Helper.KeyPressedChecker.KeyIsInvalidForLiveView(e))
			{
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The window handle already exists at Loaded. The window is hidden natively at once,
			// then the handle is published.
			IntPtr intPtr = new WindowInteropHelper(this).Handle;
			User32.ShowWindow(intPtr, User32.ShowWindowCommand.SW_HIDE);
			metersPanelHandle.Value = intPtr;
			if (Options.Options.UsesMouseVanishOnIdle)
			{
				// Created only when the option is set; Window_Unloaded checks the same option
				// before Dispose, so the two must stay in step.
				vanishManager = new VanishMouseOnIdle(this);
			}
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			if (Options.Options.UsesMouseVanishOnIdle)
			{
				vanishManager.Dispose();
			}
		}

		private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
		{
			Activate();
		}

		private void MasterMeterVisibleChanged(string str, bool value)
		{
			if (CheckAccess())
			{
				// True gives Visible. False gives Collapsed, which also removes the meter from
				// layout.
				TopLevelExceptionHandling.Invoke<Visibility>(() => MasterMeter.Visibility = (value ? Visibility.Visible : Visibility.Collapsed), s_trace, null);
			}
			else
			{
				// Synchronous re-entry: on the UI thread the repeated call takes the CheckAccess
				// branch above.
				Dispatcher.Invoke((Action)delegate
				{
					MasterMeterVisibleChanged(str, value);
				});
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// The window's native source exists from this point, so the raw touch handler is
			// created here, and only when the option asks for it.
			if (Options.Options.UsesRawTouchInput)
			{
				multiTouchHandler = new RawInputTouch(null);
			}
		}
	}
}
