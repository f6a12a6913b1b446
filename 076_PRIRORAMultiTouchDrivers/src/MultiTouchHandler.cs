/*
 * Creates one HidMultiTouchDriver for each touch-enabled screen, keyed by the screen's DeviceId,
 * and keeps that map in step with screen configuration changes. The constructor enumerates HID
 * touch screens only for logging. It builds drivers for the screens already configured, then
 * subscribes to OnScreenChanged, so later Add, Change and Remove events go through the same
 * handler. When surface hibernation is supported, an assigner pushes a list of DeviceIds whose
 * drivers must ignore touch. Every access to the driver map, whether from events or from the
 * terminal diagnostic commands, is taken under m_digitizerLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using HidLibrary;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Hibernation;
using PRIRORA.RalneRen.InputMonitor;
using PRIRORA.RalneRen.ScreenSaver;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.MultiTouchDrivers
{
 public class MultiTouchHandler
 {
  readonly static SeverityTraceSource s_trace = new SeverityTraceSource("MultiTouchHandler", SourceLevels.Information);
  /// <summary>
  /// The usage page and usage pair selects touch screen digitizers among all HID devices, both at
  /// startup and in the TOuch terminal command.
  /// </summary>
  const short DigitizersUsagePage = 13;
  const short TouchScreenUsage = 4;
  /// <summary>
  /// Set once by the constructor and read through TheHandler.
  /// </summary>
  static MultiTouchHandler s_theTouchHandler;
  /// <summary>
  /// Guards m_digitizerForDeviceId and is assigned in the constructor only when raw touch input is
  /// not in use.
  /// </summary>
  readonly object m_digitizerLock;
  /// <summary>
  /// Maps a screen DeviceId to its driver; entries are added on Add or Change and are disposed and
  /// removed on Remove.
  /// </summary>
  readonly Dictionary<string, HidMultiTouchDriver> m_digitizerForDeviceId = new Dictionary<string, HidMultiTouchDriver>();
  // ReSharper disable once NotNullMemberIsNotInitialized
  public MultiTouchHandler(bool createInputMonitors = false)
  {
   // With raw touch input the constructor returns at once: this instance is not registered, and no
   // drivers, monitors, assigner or commands are created.
   if (Options.Options.UsesRawTouchInput)
   {
    s_trace.TraceEvent(TraceEventType.Warning, 0, "MultiTouchHandler returning because Raw Touch input is used instead.");
    return;
   }
   PriroraAssert.Assert(s_theTouchHandler == null, "Only one MultiTouchHandler may be created");
   s_theTouchHandler = this;
   m_digitizerLock = new object();
   // This enumeration only feeds the log; drivers are created per configured screen below, not per
   // detected device.
   var digitizers = HidDevices.Enumerate()
    .Where(device =>
     device.Capabilities.UsagePage == DigitizersUsagePage && device.Capabilities.Usage == TouchScreenUsage)
    .ToList();
   if (digitizers.Count > 0)
   {
    s_trace.TraceEvent(TraceEventType.Information, 0, $"Detected {digitizers.Count} connected digitizers");
    foreach (HidDevice digitizer in digitizers)
    {
     s_trace.TraceEvent(TraceEventType.Information, 0, $" Name: {digitizer.Product}, vid: 0x{digitizer.Attributes.VendorId:X4}, pid: 0x{digitizer.Attributes.ProductId:X4}, port: {digitizer.UsbPort}");
     s_trace.TraceEvent(TraceEventType.Information, 0, " Path: " + digitizer.DevicePath);
     s_trace.TraceEvent(TraceEventType.Information, 0, "------");
    }
   }
   else
    s_trace.TraceEvent(TraceEventType.Warning, 0, "No digitizers were detected");
   // Screens configured before the subscription at the end of the constructor are replayed as Add
   // operations, so they get drivers at startup.
   foreach (ScreenSettings screen in ScreenConfiguration.Instance.GetScreens().Where(screen => screen.TouchEnabled))
   {
    s_trace.TraceEvent(TraceEventType.Information, 0, "Init: Create driver for touch screen {0} at startup ({1}).", screen.Name, screen.DeviceId);
    ScreenConfiguration_OnScreenChanged(screen, ScreenOperation.Add);
   }
   if (Options.Options.SupportsSurfaceHibernation)
   {
    // The assigner delivers a string list of DeviceIds in standby to
    // ScreensInStandbyCtrlOnDisplayChanged.
    var screenInStandbyCtrl = new EventAssignerControl("ScreensInStandbyCtrl", AssignerRegularity.PerConsole, 0, 0);
    screenInStandbyCtrl.DisplayChanged += ScreensInStandbyCtrlOnDisplayChanged;
    Assigner.TheAssigner.AssignByName(screenInStandbyCtrl, "ScreensInStandbyStringListAssignerFunction", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
    if (createInputMonitors) // make sure CDU doesn't create hibernation and screensaver monitors
     s_hibernationInputMonitor = new HibernationInputMonitor(UserInputInactivityCounter, HibernationSource.Touch);
   }
   if (Options.Options.SupportsTileScreenSaver & createInputMonitors) // on touch tables
    s_tileScreenSaverInputMonitor = new TileScreenSaverMonitor(UserInputInactivityCounter, HibernationSource.Touch);
   ScreenConfiguration.Instance.OnScreenChanged += ScreenConfiguration_OnScreenChanged;
   AddTerminalCommands();
  }
  // ReSharper disable once NotAccessedField.Local
  static HibernationInputMonitor s_hibernationInputMonitor;
  static TileScreenSaverMonitor s_tileScreenSaverInputMonitor; // keep for GC lifetime
  /// <summary>
  /// The same counter is passed to both the hibernation monitor and the tile screen saver monitor,
  /// each with HibernationSource.Touch.
  /// </summary>
  public static InputInactivityCounter UserInputInactivityCounter { get; } = new InputInactivityCounter();

  /// <summary>
  /// An attached bool property that defaults to true, read and written through GetMultiTouchSupport
  /// and SetMultiTouchSupport.
  /// </summary>
  public static readonly DependencyProperty MultiTouchSupportProperty = DependencyProperty.RegisterAttached(
   "MultiTouchSupport", typeof(bool), typeof(Visual), new UIPropertyMetadata(true));

  /// <summary>
  /// Every driver in the map is updated on each change: a driver whose DeviceId is in the list
  /// ignores touch, and all others accept it, including when the list is null. For example, the
  /// list {"A"} with drivers A and B sets A to ignore touch and B to accept it.
  /// </summary>
  void ScreensInStandbyCtrlOnDisplayChanged(object sender, ValueEventArgs valueEventArgs)
  {
   var args = valueEventArgs as StringListValueEventArgs;
   if (args == null)
   {
    s_trace.TraceEvent(TraceEventType.Error, 0, "Invalid Args for ScreensInStandby. Expected StringListValueEventArgs but got {0}", valueEventArgs);
    return;
   }
   lock (m_digitizerLock)
   {
    foreach (KeyValuePair<string, HidMultiTouchDriver> keyValue in m_digitizerForDeviceId)
    {
     string deviceId = keyValue.Key;
     bool ignoreTouch = args.StringListValue != null && args.StringListValue.Contains(deviceId);
     HidMultiTouchDriver driver = keyValue.Value;
     driver.SetIgnoreTouch(ignoreTouch);
     s_trace.TraceEvent(TraceEventType.Verbose, 0, "Touchscreen {0} is {1}", deviceId, ignoreTouch ? "disabled" : "enabled");
    }
   }
  }

  public static MultiTouchHandler TheHandler
  {
   get
   {
    PriroraAssert.Assert(s_theTouchHandler != null, "Trying to access MultiTouchHandler before it has been created");
    return s_theTouchHandler;
   }
  }

  public static event TouchChanged TouchChanged;

  internal void OnTouchChanged(ScreenSettings screen, bool connected)
  {
   TouchChanged?.Invoke(screen, connected);
  }

  public static void SetMultiTouchSupport(Visual visual, bool value)
  {
   visual.SetValue(MultiTouchSupportProperty, value);
  }

  public static bool GetMultiTouchSupport(Visual visual)
  {
   return (bool)visual.GetValue(MultiTouchSupportProperty);
  }

  /// <summary>
  /// Serves both the startup replay and configuration events. Screens without touch, or any screen
  /// while ProcessUtil disables multi-touch drivers, leave the map untouched, even for Remove.
  /// </summary>
  void ScreenConfiguration_OnScreenChanged(ScreenSettings screen, ScreenOperation operation)
  {
   PriroraAssert.Assert(screen != null, "ScreenConfiguration_OnScreenChanged requires valid screen settings ");
   if (!screen.TouchEnabled)
   {
    s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnScreenChanged: Ignored Screen {0} (\"{1}\" \"{2}\") because touch is disabled", screen.Name, screen.DeviceName, screen.DeviceString);
    return;
   }
   if (!ProcessUtil.EnableMultiTouchDrivers)
   {
    s_trace.TraceEvent(TraceEventType.Verbose, 0, "EnableMultiTouchDrivers is false so not creating touch driver for {0}.", screen.DeviceId);
    return;
   }
   s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnScreenChanged: Screen {0} (\"{1}\" \"{2}\") Operation {3}", screen.Name, screen.DeviceName, screen.DeviceString, operation);
   lock (m_digitizerLock)
   {
    // Null when no driver exists for this DeviceId.
    HidMultiTouchDriver digitizerForDeviceId = m_digitizerForDeviceId.TryGetValueOrDefault(screen.DeviceId);
    switch (operation)
    {
    case ScreenOperation.Add:
    case ScreenOperation.Change:
     // Add and Change behave alike: a driver is created if none exists, otherwise the existing one
     // is retargeted with SetToScreen instead of being recreated.
     if (digitizerForDeviceId == null)
     {
      // Affects only the log wording; it is true only when the key is present but maps to null.
      bool isUpdating = m_digitizerForDeviceId.ContainsKey(screen.DeviceId);
      s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnScreenChanged: " + (isUpdating ? "Updating" : "Adding") + "  multitouch support for " + screen.DeviceId);
      var newMultiTouchDriver = new HidMultiTouchDriver(screen);
      m_digitizerForDeviceId[screen.DeviceId] = newMultiTouchDriver;
     }
     else
     {
      digitizerForDeviceId.SetToScreen(screen);
     }
     break;
    // Removing an unknown DeviceId does nothing; a known driver is disposed before it leaves the
    // map.
    case ScreenOperation.Remove:
     if (digitizerForDeviceId != null)
     {
      digitizerForDeviceId.Dispose();
      m_digitizerForDeviceId.Remove(screen.DeviceId);
     }
     break;
    default:
     throw new ArgumentOutOfRangeException("operation");
    }
    // After each change the map is scanned for a HidDevicePath shared by several drivers, and
    // duplicates are only logged. For example, two screens bound to path P give one warning, on
    // the second driver visited; empty paths never warn.
    var devicePaths = new HashSet<string>();
    foreach (HidMultiTouchDriver digitizer in m_digitizerForDeviceId.Values)
    {
     if (!String.IsNullOrEmpty(digitizer.HidDevicePath) && devicePaths.Contains(digitizer.HidDevicePath))
      s_trace.TraceEvent(TraceEventType.Warning, 0, "Detected digitizer '" + digitizer.HidDevicePath + "' is used on multiple screens ");
     devicePaths.Add(digitizer.HidDevicePath);
    }
   }
  }

  /// <summary>
  /// Registers the TOuch command level with the shared interpreter; the commands that read the
  /// driver map take m_digitizerLock.
  /// </summary>
  void AddTerminalCommands()
  {
   var cmdLevel = new CmdLevel("TOuch", "Multi Touch Handler diagnostics.");
   cmdLevel.AddCmd(new Cmd("List", "List all MultiTouch drivers we have created.", ListAllDriversCmd));
   cmdLevel.AddCmd(new Cmd("HIDs", "List all Human Interface Devices.", HidsCmd));
   cmdLevel.AddCmd(new Cmd("TOuch", "List all Touch Screen devices.", TouchCmd));
   cmdLevel.AddCmd(new Cmd("ShowStandby", "List the standby states of the devices.", StandbyCmd));
   cmdLevel.AddCmd(new Cmd("ShowDebug", "Should the touches be written to the console", TouchDebug, new MandatoryArgument("enabled", "true|false")));
   cmdLevel.AddCmd(new Cmd("StopSearch", "Stop searching for hid devices.", StopSearchCmd));
   cmdLevel.AddCmd(new Cmd("StartSearch", "Start searching for hid devices.", StartSearchCmd));
   Singleton<Interp>.Instance.AddCmd(cmdLevel);
  }

  /// <summary>
  /// Restarts each driver's detect timer; StopSearchCmd stops them the same way.
  /// </summary>
  void StartSearchCmd()
  {
   Console.WriteLine("Digitizer information:");
   Console.WriteLine();
   lock (m_digitizerLock)
    foreach (KeyValuePair<string, HidMultiTouchDriver> keyValue in m_digitizerForDeviceId)
     keyValue.Value.StartDetectTimer();
  }

  void StopSearchCmd()
  {
   Console.WriteLine("Digitizer information:");
   Console.WriteLine();
   lock (m_digitizerLock)
    foreach (KeyValuePair<string, HidMultiTouchDriver> keyValue in m_digitizerForDeviceId)
     keyValue.Value.StopDetectTimer();
  }

  void StandbyCmd()
  {
   Console.WriteLine("Digitizer information:");
   Console.WriteLine();
   lock (m_digitizerLock)
   foreach (KeyValuePair<string, HidMultiTouchDriver> keyValue in m_digitizerForDeviceId)
    Console.WriteLine("  Digitizer {0} is ignoring touch {1}", keyValue.Key, keyValue.Value.IgnoringTouch);
  }

  /// <summary>
  /// When GetBoolValueForArgument returns false, all drivers keep their current debug setting.
  /// </summary>
  void TouchDebug(UserArgumentValues args)
  {
   if (args.GetBoolValueForArgument("enabled", out bool isEnabled))
   {
    lock (m_digitizerLock)
    {
     foreach (HidMultiTouchDriver keyValue in m_digitizerForDeviceId.Values)
     {
      keyValue.ShowDebugging = isEnabled;
     }
    }
   }
  }

  void ListAllDriversCmd()
  {
   lock (m_digitizerLock)
   {
    if (!m_digitizerForDeviceId.Any())
    {
     Console.WriteLine();
     Console.WriteLine("No multi-touch drivers have been created. No wonder touch doesn't work.");
    }
    else
    {
     Console.WriteLine("Multi-touch drivers:");
     Console.WriteLine();

     // Notice: iteration order here is arbitrary.
     foreach (KeyValuePair<string, HidMultiTouchDriver> keyValue in m_digitizerForDeviceId)
     {
      Console.WriteLine("  Driver for screen DeviceId {0}", keyValue.Key);
      keyValue.Value.Show("    ");
      Console.WriteLine();
     }
    }
   }
  }

  /// <summary>
  /// Lists every HID device without the digitizer filter that TouchCmd applies.
  /// </summary>
  static void HidsCmd()
  {
   List<HidDevice> digitizers = HidDevices.Enumerate().ToList();
   Console.WriteLine("All Human Interface Devices:");
   Console.WriteLine();
   DisplayHidDeviceInformation(digitizers);
  }

  static void TouchCmd()
  {
   List<HidDevice> digitizers = HidDevices.Enumerate()
    .Where(device => device.Capabilities.UsagePage == DigitizersUsagePage && device.Capabilities.Usage == TouchScreenUsage)
    .ToList();
   Console.WriteLine("All Touch Screen Devices:");
   Console.WriteLine();
   DisplayHidDeviceInformation(digitizers);
  }

  /// <summary>
  /// Each device prints its details through Show with an indent; an empty list prints a single
  /// notice instead.
  /// </summary>
  static void DisplayHidDeviceInformation(List<HidDevice> devices)
  {
   if (devices.Any())
   {
    foreach (HidDevice device in devices)
    {
     device.Show("    ");
     Console.WriteLine();
    }
   }
   else
    Console.WriteLine("No devices found");
  }
 }
}
