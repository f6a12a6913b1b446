/*
 * Hosts the meters display window and makes it the selection manager for strip selection, with
 * itself as the single bank whose strips are the ISelectionStrip children of MetersPanel. The
 * constructor creates assigner variables for the panel handle and the master meter visibility,
 * then sets up the strip select-switch manager. When the window loads it hides itself and
 * publishes its native handle, and it is shown again only after Increase has been called and
 * FPLoaded turns true. Once the window source exists, a window-procedure hook passes raw input to
 * RawInputTouch when raw touch is in use, and Alt+F4 is swallowed so the window cannot be closed
 * from the keyboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.GUIUtils;
using PRIRORA.MultiTouchDrivers;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace MetersDisplay
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MemoryStackMethodTree : ISelectionManager, ISelectionBank
  {
    /// <summary>
    /// The iterator yields this once, so the window acts as both the manager and its only bank.
    /// </summary>
    IEnumerable<ISelectionBank> ISelectionManager.Banks
    {
      get
      {
        yield return this; // a manager with a single bank
      }
    }

    private readonly PRIRORA.AssignerLib.AssignerVariable<IntPtr> m_MetersDisplayPanelHandle;
    private readonly AssignerVariable<bool> m_MasterGain;
    private AssignerVariable<bool> m_FrontPanelIsLoaded;
    private VanishMouseOnIdle m_vanishMouseOnIdle;
    private RawInputTouch m_RawInputTouch;
    private ISelectionStrip m_lastSelectedStrip;

    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MainWindow");

    ISelectionStrip ISelectionManager.LastSelectedStrip
    {
      get => m_lastSelectedStrip;
      set => m_lastSelectedStrip = value;
    }

    IEnumerable<ISelectionStrip> ISelectionBank.Strips
    {
      // Evaluated lazily on every enumeration, so strips added to or removed from MetersPanel
      // later are reflected; children not implementing ISelectionStrip are skipped.
      get => MetersPanel.Children.OfType<ISelectionStrip>();
    }

    public MemoryStackMethodTree()
    {
      // Must run before anything below touches XAML elements such as MasterGrid or MetersPanel.
      InitializeComponent();

      // Switch to check the Meter Panel visibility.
      m_MetersDisplayPanelHandle = new AssignerVariable<IntPtr>("MetersPanelHandle", AssignerFunctionLocation.GraphicsAssigner);

      // Master gain visibility.
      m_MasterGain = new AssignerVariable<bool>("MasterMeterVisible", AssignerFunctionLocation.GraphicsAssigner);
      // The value can change on any thread; MasterGain_OnValueChanged marshals itself to the UI
      // thread.
      m_MasterGain.OnValueChanged += MasterGain_OnValueChanged;

      GuiStripSelectSwitchManager.Instance.SetBaseFuncs(
        "StripControls", 0, true,
        default(SelectSwitchManager.SelectSwitchMode),
        AssignerFunctionLocation.GraphicsAssigner);

			this.ConfigureManagedStrips();
    }

    public void Increase()
    {
      // Created here rather than in the constructor, so no show request can arrive until Increase
      // is called.
      m_FrontPanelIsLoaded = new AssignerVariable<bool>("FPLoaded", AssignerFunctionLocation.GraphicsAssigner);
      m_FrontPanelIsLoaded.OnValueChanged += FrontPanelIsLoaded_Changed;
    }

    private void FrontPanelIsLoaded_Changed(string rawLine, bool frontPanelIsLoaded)
    {
      // Show the window if the FP is loaded.
      if (frontPanelIsLoaded)
      {
        // BeginInvoke queues Show on the UI thread without blocking the caller; a false value is
        // ignored, so this handler never hides the window.
        Dispatcher.BeginInvoke(new Action(this.Show));
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Alt+F4 arrives as Key.System with the real key in SystemKey; marking it handled stops the
      // default close while the base call still runs.
      if (e.Key == Key.System && e.SystemKey == Key.F4)
      {
        // stop the window closing when alt+F4 is pressed
        e.Handled = true;
      }

      // if not handled then folow the normal behaviour...
      base.OnKeyDown(e);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      IntPtr wpfHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;

      // The window is hidden as soon as it loads and stays hidden until FrontPanelIsLoaded_Changed
      // shows it.
      Win32API.ShowWindow(wpfHandle, (int)Win32API.SHOWWINDOW.SW_HIDE);
      m_MetersDisplayPanelHandle.Value = wpfHandle;

      if (Options.Options.UsesMouseVanishOnIdle)
      {
       this.m_vanishMouseOnIdle = new VanishMouseOnIdle(this);
      }
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      if (Options.Options.UsesMouseVanishOnIdle)
      {
        // Uses the same option check as Window_Loaded, so Dispose is attempted only when the
        // object was created there.
        m_vanishMouseOnIdle.Dispose();        
      }
    }

    private void Window_PreviewTouchDown(object sender, TouchEventArgs e)
    {
      // make sure the applications are visible when do first input, and that when they are already active you can also use them.
      Activate();
    }

    private void MasterGain_OnValueChanged(string rawLine, bool masterGain)
    {
      // On the UI thread the visibility is set directly under TopLevelExceptionHandling; otherwise
      // Dispatcher.Invoke re-enters this method synchronously on the UI thread, where CheckAccess
      // then succeeds. Collapsed rather than Hidden means the master grid takes no layout space.
      if (CheckAccess())
      {
        TopLevelExceptionHandling.Invoke<Visibility>(
          () => MasterGrid.Visibility = masterGain ? Visibility.Visible : Visibility.Collapsed,
          s_trace, null);
        return;
      }
      Dispatcher.Invoke(new Action(() => MasterGain_OnValueChanged(rawLine, masterGain)));
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
      base.OnSourceInitialized(e);

      HwndSource source = HwndSource.FromVisual(this) as HwndSource;
      PriroraAssert.Assert(source != null, "Invalid source when creating FrontPanelWindow");
      // Add the hook CustomWinProc for handling raw input.
      source.AddHook(new System.Windows.Interop.HwndSourceHook(CustomWinProc));

      // Without raw touch m_RawInputTouch stays null, and CustomWinProc then passes every message
      // through untouched.
      if (RawInputTouch.UsingRawTouch())
      {
        //  Register for raw touch input.
        m_RawInputTouch = new RawInputTouch(source.Handle, null);
      }
    }

    private IntPtr CustomWinProc(IntPtr wpfHandle, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      // Only message 255 is forwarded; handled takes ProcessRawInput's result, so WPF keeps
      // processing the message when that is false. The return value is always zero.
      if (msg == 255 && m_RawInputTouch != null)
      {
        handled = m_RawInputTouch.ProcessRawInput(lParam);
      }
      return IntPtr.Zero;
    }
  }
}
