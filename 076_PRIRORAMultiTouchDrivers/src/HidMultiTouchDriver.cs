/*
 * Finds the HID touch digitizer that belongs to one screen, opens it through a HidDeviceMonitor,
 * and turns its input reports into WPF touch input for windows of the current process. The
 * constructor and a one-shot five-second retry timer both call OpenTouchDevice, which picks a
 * device either by the screen's digitizer filters or by product name, under a static lock shared
 * by every driver instance. Reports arrive through the IHidReportCallback members: Report parses
 * each one with ParseReport, maps the raw axes to desktop pixels for the screen's rotation, drops
 * contacts that belong to ignored touches, and hands the rest to the UI dispatcher. ReportContacts
 * then finds the window under each point and feeds a CustomTouchDevice that is kept per touch id.
 * HidMultiTouchReport wraps one HidDeviceData and collects the parsed contacts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using HidLibrary;
using PRIRORA.ScreenConfigurationLib;
using static PRIRORA.ScreenConfigurationLib.Win32API;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MultiTouchDrivers
{
    /// <summary>
    /// One driver serves one screen. OriginalScreenSettings chooses which device to open, and
    /// ScreenSettings, which SetToScreen can replace, drives coordinate mapping and the Enabled
    /// check.
    /// </summary>
    public class HidMultiTouchDriver : IHidReportCallback, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Trace source for driver state, device search and parse errors.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HidMultiTouchDriver", SourceLevels.Information);
        /// <summary>
        /// Separate trace source that timestamps each contact at two points: when it is parsed in
        /// Report and when it is delivered in ReportContact.
        /// </summary>
        private static readonly SeverityTraceSource s_traceNjd = new SeverityTraceSource("HidNjd", SourceLevels.Information);

        /// <summary>
        /// Settings given to the constructor. Only these are used to search for and describe the
        /// digitizer, even after SetToScreen has changed ScreenSettings.
        /// </summary>
        private PRIRORA.ScreenConfigurationLib.ScreenSettings OriginalScreenSettings { get; set; }
        /// <summary>
        /// Current target screen. Its Bounds, Rotation and StartTouchId turn raw HID values into
        /// desktop coordinates and contact ids.
        /// </summary>
        private PRIRORA.ScreenConfigurationLib.ScreenSettings ScreenSettings { get; set; }
        /// <summary>
        /// When true, DebugReport also writes each contact to the console, and the contacts are
        /// logged even if verbose tracing is off.
        /// </summary>
        public bool ShowDebugging { private get; set; } = false;
        /// <summary>
        /// While true, Report records every new down contact in m_ignoredTouchIds, so the whole
        /// touch is suppressed until its up event.
        /// </summary>
        public bool IgnoringTouch { get; private set; } = false;

        /// <summary>
        /// Reports are dropped in Report when no current settings exist or the current screen has
        /// touch disabled.
        /// </summary>
        private bool Enabled { get { return ScreenSettings != null ? ScreenSettings.TouchEnabled : false; } }
        /// <summary>
        /// Path of the device handed to the monitor on the last successful search. It stays null
        /// until a device has been found.
        /// </summary>
        public string HidDevicePath { get; private set; } = null;

        private HidDeviceMonitor m_hidMonitor;
        /// <summary>
        /// Starts true, so the first OnOpen raises OnTouchChanged(true). OnError only notifies and
        /// re-arms the timer when this is false, so repeated errors after one failure are just
        /// logged.
        /// </summary>
        private bool m_error;
        /// <summary>
        /// Maps each offset contact id to its CustomTouchDevice. Entries are created lazily in
        /// ReportContact on a window's dispatcher thread and are never removed in this class.
        /// </summary>
        private readonly Dictionary<int, CustomTouchDevice> m_devices = new Dictionary<int, CustomTouchDevice>();
        /// <summary>
        /// Offset contact ids whose events are being suppressed. An id is added on a down contact
        /// while IgnoringTouch is set and removed when its up contact arrives.
        /// </summary>
        public HashSet<int> m_ignoredTouchIds = new HashSet<int>();
        /// <summary>
        /// Used in ReportContacts so that only windows owned by this process receive touch input.
        /// </summary>
        private readonly uint m_currentProcessId;

        /// <summary>
        /// Created disarmed with an infinite period, so each Change call schedules at most one
        /// TryOpenTouchDevice run on a thread-pool thread.
        /// </summary>
        private readonly Timer m_hidDetectTimer;
        /// <summary>
        /// Set by StopDetectTimer. When true, a failed search in OpenTouchDevice does not re-arm
        /// the timer.
        /// </summary>
        private bool m_skipRetrySearch;
        /// <summary>
        /// Static, so device enumeration and opening are serialised across every driver instance
        /// and between the constructor and timer callbacks.
        /// </summary>
        private static readonly Object s_searchLock = new object();
        #endregion Private Variables
        #region CTOR and Destruction

        /// <summary>
        /// Every path through the constructor arms nothing on the timer except through
        /// OpenTouchDevice. When touch is disabled for the screen, no monitor is created and no
        /// search is attempted.
        /// </summary>
        public HidMultiTouchDriver(ScreenSettings settings)
        {
            PriroraAssert.Assert(settings != null, "Unable to create HidMultiTouchDriver without valid screen settings");
            this.OriginalScreenSettings = settings;
            ScreenSettings = settings;
            m_error = true;
            // The timer is created before any early return, so StartDetectTimer and
            // StopDetectTimer can use it even when the constructor stops early.
            m_hidDetectTimer = new Timer(TryOpenTouchDevice, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            m_currentProcessId = Win32.GetCurrentProcessId();
            if (settings == null) 
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Called with null ScreenSettings.");
                return;
            }
            if( !settings.TouchEnabled)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "Constructor: Cannot initialise touch for screen " + settings.Name + " as touch is not enabled for this screen");
                return;
            }
            // The monitor must exist and have its callback set before OpenTouchDevice runs,
            // because OpenTouchDevice hands the found device straight to m_hidMonitor.Open.
            m_hidMonitor = new HidDeviceMonitor();
            if (m_hidMonitor == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Constructor: Cannot create HID Monitor for screen " + settings.Name);
                return;
            }
            m_hidMonitor.SetReportCallback(this);

            // The first search runs synchronously on the constructing thread. If no device is
            // found, later attempts run from the timer.
            OpenTouchDevice();
        }

        /// <summary>
        /// Used only when the screen has no digitizer filters. A device matches when its product
        /// string equals the configured one exactly. When a CollectionId is configured, the device
        /// path must also contain it as a substring. An empty or null CollectionId skips the path
        /// check.
        /// </summary>
        private bool DoesHidDeviceMatchDigitizerSettings(HidDevice connectedDigitizer, DigitizerSettings supportedDigitizer)
        {
            if (supportedDigitizer.DigitizerProduct != connectedDigitizer.Product)
                return false;
            if (!String.IsNullOrEmpty(supportedDigitizer.CollectionId) && !connectedDigitizer.DevicePath.Contains(supportedDigitizer.CollectionId))
                return false;
            return true;
        }

        /// <summary>
        /// Keeps each device that passes every check of at least one filter. The checks run in this
        /// order: collection, then vendor and product id, then, only when filterUsbPort is set, the
        /// USB port. The break after Add stops a device from being added twice when several filters
        /// accept it.
        /// </summary>
        private static List<HidDevice> GetFilteredDigitizers(List<HidDevice> digitzers, DigitizerSettings[] filters, bool filterUsbPort = false)
        {
            List<HidDevice> result = new List<HidDevice>();

            foreach (var digitizer in digitzers)
            {
                foreach (var filter in filters)
                {
                    if (!filter.IsValidCollection(digitizer.DevicePath))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetFilteredDigitizers: Filtered digitizer " + digitizer.DevicePath + " by collection " + filter.CollectionId);
                        continue;
                    }
                    if (!filter.IsValidVendorAndProductId(digitizer.Attributes.VendorId, digitizer.Attributes.ProductId))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "GetFilteredDigitizers: Filtered digitizer " + digitizer.Attributes.VendorHexId + ", " + digitizer.Attributes.ProductHexId + " by vendor and product id " + filter.TouchVendorId + ", " + filter.TouchProductId);
                        continue;
                    }
                    if (filterUsbPort && !filter.IsValidTouchPort(digitizer.UsbPort))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("GetFilteredDigitizers: Filtered digitizer {0} by device port {1}", digitizer.UsbPort, filter.TouchPortNumber));
                        continue;
                    }
                    result.Add(digitizer);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Entry point for the timer callback. Exceptions are always caught and logged here,
        /// including ones OpenTouchDevice rethrows, so they never escape onto the thread-pool
        /// thread.
        /// </summary>
        private void TryOpenTouchDevice(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TryOpenTouchDevice");
                OpenTouchDevice();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, $"TryOpenTouchDevice failed with {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Attempt to attach to device for this monitor
        /// </summary>
        private void OpenTouchDevice()
        {
            try
            {
                HidDevice hidDevice = null;
                lock (s_searchLock)
                {
                    // Enumeration happens inside the lock, so two drivers cannot enumerate and
                    // open devices at the same time.
                    IEnumerable<HidDevice> devices = HidDevices.Enumerate();
                    PriroraAssert.Assert(devices != null, "OpenTouchDevice: HidDevices.Enumerate returned null");
                    PriroraAssert.Assert(OriginalScreenSettings != null, "OpenTouchDevice: OriginalScreenSettings was null");
                    PriroraAssert.Assert(m_hidMonitor != null, "OpenTouchDevice: m_hidMonitor was null");
                    PriroraAssert.Assert(OriginalScreenSettings.TouchEnabled, "OpenTouchDevice: Touch is not enabled for screen");
#pragma warning disable 618
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"OpenTouchDevice: Thread {Thread.CurrentThread.ManagedThreadId} trying to open digitizer for {OriginalScreenSettings.DeviceId}");
#pragma warning restore 618

                    // Usage page 0x0D with usage 0x04 is the HID Digitizer page's Touch Screen
                    // collection, so pens, touchpads and other HID devices are excluded before any
                    // filtering.
                    var touchDigitizers = devices.Where(device => device.Capabilities.UsagePage == 0x000d && device.Capabilities.Usage == 0x04).ToList();
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"OpenTouchDevice: Enumerated {touchDigitizers.Count} digitizers");

                    if (OriginalScreenSettings.DigitizerFilters != null)
                    {
                        PriroraAssert.Assert(OriginalScreenSettings.DigitizerFilters.Any(), "DigitizerFilters was not null but contains no entries");
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "OpenTouchDevice: Filtering touch devices");
                        // The first pass ignores USB ports. The port check is applied only when
                        // more than one device matches. Example: two identical panels both pass
                        // the vendor and product check, so the second pass re-filters the full
                        // digitizer list with TouchPortNumber.
                        List<HidDevice> filteredDigitizers = GetFilteredDigitizers(touchDigitizers, OriginalScreenSettings.DigitizerFilters);
                        if (filteredDigitizers.Count > 1)
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, "OpenTouchDevice: Filtering touch devices by USB port as well");
                            // This pass can return zero devices if no candidate is on the
                            // configured port. In that case FirstOrDefault below yields null and
                            // the retry path runs.
                            filteredDigitizers = GetFilteredDigitizers(touchDigitizers, OriginalScreenSettings.DigitizerFilters, true);
                        }
                        if (filteredDigitizers.Count > 1) // Still multiple digitizers using the same port
                        {
                            s_trace.TraceEvent(TraceEventType.Warning, 0, "OpenTouchDevice: more than one touch device found for Screen " + OriginalScreenSettings.Name + ".");
                        }
                        if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"Found {filteredDigitizers.Count} digitizers matching Screen {OriginalScreenSettings.Name}");
                            foreach (var digitizer in filteredDigitizers)
                            {
                                s_trace.TraceEvent(TraceEventType.Verbose, 0, $" Device {digitizer.Manufacturer} {digitizer.Product} on port {digitizer.UsbPort}, path {digitizer.DevicePath}");
                            }
                        }
                        // With several matches still left, the first one in enumeration order is
                        // taken. An empty list gives null.
                        hidDevice = filteredDigitizers.FirstOrDefault();
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "OpenTouchDevice: Screen " + OriginalScreenSettings.Name + ". Searching for DigitizerProduct");
                        // The fallback path needs exactly one product-name match. Zero or several
                        // matches leave hidDevice null, so an ambiguous setup is retried rather
                        // than guessed.
                        var supportedDigitizers = ScreenConfiguration.Instance.GetDigitizerSettingsForScreenId(OriginalScreenSettings.Id);
                        if (supportedDigitizers != null)
                        {
                            var matchingSupportedDigitizers = new System.Collections.Generic.List<HidLibrary.HidDevice>();
                            foreach (var digitizer in touchDigitizers)
                            {
                                foreach (var supportedDigitizer in supportedDigitizers)
                                {
                                    if (DoesHidDeviceMatchDigitizerSettings(digitizer, supportedDigitizer))
                                    {
                                        matchingSupportedDigitizers.Add(digitizer);
                                        break;
                                    }
                                }
                            }
                            if (matchingSupportedDigitizers.Count == 0)
                            {
                                s_trace.TraceEvent(TraceEventType.Warning, 0, "OpenTouchDevice: Screen " + OriginalScreenSettings.Name + ". Unable to find supported digitizer ");
                            }
                            else if (matchingSupportedDigitizers.Count != 1)
                            {
                                s_trace.TraceEvent(TraceEventType.Warning, 0, $"OpenTouchDevice: Screen {OriginalScreenSettings.Name} matched {matchingSupportedDigitizers.Count()} digitizers ");
                                foreach (var digitizer in matchingSupportedDigitizers)
                                {
                                    s_trace.TraceEvent(TraceEventType.Warning, 0, $"OpenTouchDevice: Screen {OriginalScreenSettings.Name}. matching digitizer {digitizer}");
                                }
                            }
                            else
                            {
                                var device = matchingSupportedDigitizers.First();
                                s_trace.TraceEvent(TraceEventType.Verbose, 0, "OpenTouchDevice: Screen " + OriginalScreenSettings.Name + ". Found correct digitizer " + device.Product);
                                hidDevice = device;
                            }
                        }
                    }

                    if (hidDevice == null)
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "OpenTouchDevice: No touch device found for screen {0}", OriginalScreenSettings.Name);

                        // The timer is one-shot, so each failed search schedules just one more
                        // attempt. The result is a five-second polling loop until a device is
                        // found or StopDetectTimer is called.
                        if (m_skipRetrySearch)
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, "OpenTouchDevice: Skipping resetting search timer.");
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Verbose, 0, "OpenTouchDevice: Setting TryOpenTouchDevice start in 5 seconds.");
                            m_hidDetectTimer.Change(TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
                        }

                        return;
                    }
#pragma warning disable 618
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"OpenTouchDevice: Screen {OriginalScreenSettings.Id} opened {hidDevice.Product}, pid = {hidDevice.Attributes.ProductHexId}, vid = {hidDevice.Attributes.VendorHexId}, port = {hidDevice.UsbPort}");
#pragma warning restore 618
                    // The path is recorded only after Open returns without throwing.
                    m_hidMonitor.Open(hidDevice);
                    HidDevicePath = hidDevice.DevicePath;
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"OpenTouchDevice: Problem finding and opening touch device: {ex}. Looking for digitizer for screen {OriginalScreenSettings.Id}, {OriginalScreenSettings.DeviceName}");
                // Exceptions are swallowed unless the process is configured to terminate on
                // unhandled exceptions. When rethrown from a timer run, TryOpenTouchDevice still
                // catches them.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        #endregion CTOR and Destruction

        #region Reporting

        /// <summary>
        /// Convert the data from this report to a MultiTouchReport ready to fire
        /// </summary>
        /// <param name="report"></param>
        /// <returns>True if MultiTouchReport needs to be fired</returns>
        protected bool ParseReport(HidMultiTouchReport report)
        {
            PriroraAssert.Assert(ScreenSettings != null, "ParseReport has invalid ScreenSettings");
            const ushort digitizerUsagePage = 0x0D; // digitizer
            const ushort touchContactCountUsage = 0x54; // contact count
            const ushort digitizerContactIdUsage = 0x51;
            const ushort digitizerContactTipUsage = 0x42;
            const ushort genericDesktopUsagePage = 0x01; // generic desktop
            const ushort xAxisUsage = 0x30; // x
            const ushort yAxisUsage = 0x31; // y

            // Node 0 is read for the report-level contact count. Each contact is then read from
            // nodes 1 through touchCount. Example: a contact count of 2 means nodes 1 and 2 are
            // read. If the count usage is missing, every node after node 0 is treated as a
            // contact.
            var ok = report.GetValue(0, digitizerUsagePage, touchContactCountUsage, out var contactCount);
            var sw = new Stopwatch();
            sw.Start();
            // One loop per touch
            var touchCount = ok ? contactCount : report.NodeCount - 1;
            for (ushort usagePointer = 1; usagePointer <= touchCount; usagePointer++)
            {
                // A node without a contact id is skipped, and the remaining nodes are still
                // processed.
                if (!report.GetValue(usagePointer, digitizerUsagePage, digitizerContactIdUsage,
                    out var touchId))
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "Unable to determine touch id for loop counter {0}", usagePointer);
                    continue;
                }

                // Records whether the tip switch usage is present on this node. The result is
                // passed as the fourth TouchContact argument.
                var touchUp = report.HasUsage(usagePointer, 0x0D, digitizerContactTipUsage);
                report.GetValue(usagePointer, genericDesktopUsagePage, xAxisUsage, out var x);
                report.GetRange(usagePointer, genericDesktopUsagePage, xAxisUsage, out var xStart, out var xEnd);
                report.GetValue(usagePointer, genericDesktopUsagePage, yAxisUsage, out var y);
                report.GetRange(usagePointer, genericDesktopUsagePage, yAxisUsage, out var yStart, out var yEnd);
                // The logical minimum and maximum of each axis set the scale. A zero range would
                // make the ratio below divide by zero, so that contact is skipped instead.
                var rangeX = xEnd - xStart;
                var rangeY = yEnd - yStart;

                if (rangeX == 0 || rangeY == 0)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Invalid screen range. Got rangeX = {0}, rangeY = {1}. Ignoring touch input", rangeX, rangeY);
                    s_trace.TraceEvent(TraceEventType.Error, 0, "  Additional variables. touch id {0} got ({1},{2}). Touchcount {3}", touchId, x ,y, touchCount);
                    continue;
                }
                // x & y are in screen space at this point, we need to map them to screen coords now
                var xRatio = (float)(x - xStart) / (float)rangeX;
                var yRatio = (float)(y - yStart) / (float)rangeY;
                int screenSpaceX;
                int screenSpaceY;
                // The rotation cases either invert an axis or swap the axes. Example:
                // Rotate180Degress with yRatio 0.25 and a width of 1080 gives screenSpaceX = 0.75
                // * 1080 = 810, and screenSpaceY comes from xRatio scaled by the height.
                switch (ScreenSettings.Rotation)
                {
                    case DisplayConfigRotation.Rotate90degrees:// Landscape (Windows default)
                        screenSpaceX = (int)(xRatio * ScreenSettings.Bounds.Width);
                        screenSpaceY = (int)(yRatio * ScreenSettings.Bounds.Height);
                        break;
                    case DisplayConfigRotation.Rotate270degrees://Landscape Flipped (Windows rotated 'landscaped flipped')
                        screenSpaceX = (int)((1 - xRatio) * ScreenSettings.Bounds.Width);
                        screenSpaceY = (int)((1 - yRatio) * ScreenSettings.Bounds.Height);
                        break;
                    case DisplayConfigRotation.Rotate180Degress: // Portrait (windows rotated 90)
                        screenSpaceX = (int)((1 - yRatio) * ScreenSettings.Bounds.Width);
                        screenSpaceY = (int)(xRatio * ScreenSettings.Bounds.Height);
                        break;
                    case DisplayConfigRotation.Rotate180DegressFlipped: // Portait Flipped (Windows rotated 270) 
                        screenSpaceX = (int)(yRatio * ScreenSettings.Bounds.Width);
                        screenSpaceY = (int)((1 - xRatio) * ScreenSettings.Bounds.Height);
                        break;
                    default:
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Unsupported screen orientation. Ignoring touch input");
                        // An unsupported rotation drops the whole report, including contacts
                        // already added from earlier nodes, because Report returns as soon as this
                        // yields false.
                        return false;
                }

                // Adding the screen origin turns screen-relative pixels into desktop coordinates.
                // WindowFromPoint in ReportContacts needs desktop coordinates.
                var windowsX = screenSpaceX + ScreenSettings.Bounds.X;
                var windowsY = screenSpaceY + ScreenSettings.Bounds.Y;

                // The device's contact id is offset by the screen's StartTouchId. Example: touch
                // id 3 with a StartTouchId of 100 becomes 103. Every later lookup in m_devices and
                // m_ignoredTouchIds uses the offset id.
                TouchContact contact = new TouchContact(touchId + ScreenSettings.StartTouchId, windowsX, windowsY, touchUp, 2, 2);
                report.AddContact(contact);
            }
            sw.Stop();
            // Any report that parses successfully counts as user activity, even if every contact
            // is later filtered out or skipped.
            MultiTouchHandler.UserInputInactivityCounter?.ResetInactivityCount();
            return true;
        }

        private void DebugReport(HidMultiTouchReport report)
        {
            // Returns early unless console debugging or verbose tracing is on, so per-contact
            // string formatting is not paid for in normal running.
            if (!ShowDebugging && !s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                return;
            foreach (TouchContact contact in report.Contacts)
            {
                var msgContact = string.Format("{0} Got Touch id: {1} at ({2}, {3}), down:{4} w {5} h {6}",
                        Thread.CurrentThread.ManagedThreadId, contact.Id, contact.X, contact.Y, contact.Down, contact.Width, contact.Height);
                s_trace.TraceEvent(TraceEventType.Verbose, 0, msgContact);
                if (ShowDebugging)
                {
                    Console.WriteLine(msgContact);
                }
            }
        }

        /// <summary>
        /// Fire this MultiTouchReport
        /// </summary>
        /// <param name="report"></param>
        protected void Report(HidMultiTouchReport report)
        {
            // Enabled reads the current ScreenSettings, so a screen switched in by SetToScreen
            // with touch disabled silences this driver.
            if (!Enabled)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "Got report but not enabled!");
                return;
            }

            try
            {
                if (!ParseReport(report))
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "ParseReport on {0} returned false.", ScreenSettings.Name) ;
                    return; // Drop report
                }
                foreach (TouchContact touch in report.Contacts)
                {
                    s_traceNjd.TraceEvent(TraceEventType.Verbose, "{0}: Processing HID contact: {1} {2} @ ({3}, {4})", Stopwatch.GetTimestamp(), touch.TouchContactId, touch.Down, touch.X, touch.Y);
                }

                // Only down contacts are recorded. A touch already in progress when ignoring
                // starts keeps being delivered.
                if (IgnoringTouch)
                {
                    foreach (TouchContact contact in report.Contacts.Where(contact => contact.Down == true))
                    {
                        m_ignoredTouchIds.Add(contact.Id);
                    }
                }

                // Up events clear the id only after the filter below runs, so the final up of an
                // ignored touch is suppressed along with the rest of it.
                var upContacts = report.Contacts.Where(contact => contact.Down == false).ToList();

                report.Contacts.RemoveAll(x => m_ignoredTouchIds.Contains(x.Id));

                foreach (TouchContact contact in upContacts)
                {
                    m_ignoredTouchIds.Remove(contact.Id);
                }

                if (report.Contacts.Count > 0)
                {
                    DebugReport(report);

                    // Without a WPF application there is no dispatcher to deliver to, so the
                    // filtered contacts are discarded.
                    if (Application.Current == null)
                        return;
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        // We are on the correct UI thread so go direct
                        ReportContacts(report);
                    }
                    else
                    {
                        // Not on the dispatcher thread, so queue the call on the dispatcher thread instead
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<HidMultiTouchReport>(ReportContacts), report);
                    }
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ParseReport on {0} exception: {1}", ScreenSettings.Name, ex.Message);
            }
        }

        /// <summary>
        /// Runs on the application dispatcher. For each contact, the window under the point decides
        /// the target. When the point is over no window or over another process's window, an
        /// existing device for that id gets SendReleaseToWindowWhenNotIntersecting, and no new
        /// device is created.
        /// </summary>
        private void ReportContacts(HidMultiTouchReport report)
        {
            foreach (TouchContact contact in report.Contacts)
            {
                CustomTouchDevice device;
                m_devices.TryGetValue(contact.Id, out device);
                IntPtr hWindow = Win32.WindowFromPoint(new TagPoint(contact.X, contact.Y));
                if (hWindow == IntPtr.Zero)
                {
                    device?.SendReleaseToWindowWhenNotIntersecting();
                    continue;
                }
                uint processID;
                Win32.GetWindowThreadProcessId(hWindow, out processID);
                if (processID != m_currentProcessId)
                {
                    device?.SendReleaseToWindowWhenNotIntersecting();
                    continue;
                }
                // HwndSource.FromHwnd gives null for a window in this process that WPF does not
                // host, and such contacts are skipped.
                PresentationSource source = HwndSource.FromHwnd(hWindow);
                if (source == null)
                    continue;
                ReportContact(source, contact, device);
            }
        }

        /// <summary>
        /// A window can belong to a different dispatcher from the application's. In that case the
        /// call re-enters itself through a blocking Invoke on that window's dispatcher, so
        /// m_devices is only changed on a window's own thread.
        /// </summary>
        private void ReportContact(PresentationSource source, TouchContact contact, CustomTouchDevice device)
        {
            if (source.Dispatcher.CheckAccess())
            {
                TopLevelExceptionHandling.Invoke(() =>
                {
                    s_traceNjd.TraceEvent(TraceEventType.Verbose, "{0}: Reporting HID contact: {1} {2} @ ({3}, {4})", Stopwatch.GetTimestamp(), contact.TouchContactId, contact.Down, contact.X, contact.Y);
                    // A device is created and the contact delivered only when the window's root
                    // visual has multi-touch support turned on through MultiTouchHandler.
                    if (source.RootVisual != null && MultiTouchHandler.GetMultiTouchSupport(source.RootVisual))
                    {
                        if (device == null)
                        {
                            // The new device is tied to the first window its id touched. Later
                            // contacts with the same id reuse it and pass their own source to
                            // ReportContact.
                            device = new CustomTouchDevice(contact.Id, source);
                            m_devices.Add(contact.Id, device);
                        }
                        Point point = new Point(contact.X, contact.Y);
                        Size size = new Size(contact.Width, contact.Height);
                        // The point is converted from desktop pixels to root-visual coordinates.
                        // The width and height come from the contact, and ParseReport always sets
                        // them to 2.
                        device.ReportContact(source, source.RootVisual.PointFromScreen(point), size, contact.Down);
                    }
                }, s_trace, null);
            }
            else
            {
                source.Dispatcher.Invoke(() => { ReportContact(source, contact, device); });
            }
        }

        #endregion Reporting

        #region Interface IHidReportCallback

        /// <summary>
        /// Callback for HidLibrary failed, will never be called again
        /// </summary>
        /// <param name="error"></param>
        void IHidReportCallback.OnError(string error)
        {
            // Every error is logged, but only the first error after a successful open reports
            // touch as lost and schedules a reopen attempt.
            s_trace.TraceEvent(TraceEventType.Error, 0, "HIDLibrary: {0}.", error);
            if (!m_error)
            {
                m_error = true;
                MultiTouchHandler.TheHandler.OnTouchChanged(ScreenSettings, false);
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnError: Setting TryOpenTouchDevice start in 5 seconds.");
                m_hidDetectTimer.Change(TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Callback for HidLibrary report
        /// </summary>
        /// <param name="report"></param>
        void IHidReportCallback.OnReport(HidDeviceData report)
        {
            // Reads that did not succeed are dropped silently. Each successful read gets a new
            // HidMultiTouchReport, so contacts never carry over between reports.
            if (report.Status == HidDeviceData.ReadStatus.Success)
                Report(new HidMultiTouchReport(report));
        }

        /// <summary>
        /// HidLibrary callback for successful open of HidDevice
        /// </summary>
        void IHidReportCallback.OnOpen()
        {
            // Raises OnTouchChanged(true) only on the move from the error state. This covers the
            // first open after construction, because m_error starts true.
            if (m_error)
            {
                MultiTouchHandler.TheHandler.OnTouchChanged(ScreenSettings, true);
                m_error = false;
            }
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnOpen: Touch device \"" + m_hidMonitor.HidDeviceProduct() + "\" for screen " + ScreenSettings.Name + " opened.");
        }

        /// <summary>
        /// HidLibrary callback for failure or closure of active HidDevice
        /// </summary>
        void IHidReportCallback.OnClose()
        {
            // The null checks are taken before OnTouchChanged is called and are used only for the
            // warnings below.
            bool hidDeviceNull = (m_hidMonitor.HidDevice == null);
            bool screenSettingsNull = (ScreenSettings == null);
            bool originalSettingsNull = (OriginalScreenSettings == null);

            MultiTouchHandler.TheHandler.OnTouchChanged(ScreenSettings, false);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnClose: Setting TryOpenTouchDevice wait forever.");
            // Closing disarms any pending retry. Unlike OnError, it does not schedule a new search
            // and leaves m_error unchanged.
            m_hidDetectTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            if (hidDeviceNull)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "OnClose: m_hidDevice was invalid.");
            }

            if (screenSettingsNull)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "OnClose: ScreenSettings was invalid.");
            }

            if (screenSettingsNull)
            {
                if (originalSettingsNull)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "OnClose: OriginalScreenSettings was invalid also.");
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "OnClose: Invalid settings for {0}", OriginalScreenSettings.DeviceId);
                }
            }
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "OnClose: Touch device \"" + m_hidMonitor.HidDeviceProduct() + "\" for screen " + ScreenSettings.Name + " closed.");
        }

        /// <summary>
        /// Remove reference and callbacks from m_hidMonitor
        /// </summary>
        public void Dispose()
        {
            // Returns early when no monitor exists, so a second Dispose call does nothing.
            if (m_hidMonitor == null)
                return;
            m_hidMonitor.Close();
            // The callback is detached after Close and the timer disposed afterwards, and
            // m_hidMonitor is cleared last, which makes later Dispose calls return early.
            m_hidMonitor.SetReportCallback(null);
            m_hidDetectTimer.Dispose();
            m_hidMonitor = null;
        }

        #endregion Interface IHidReportCallback

        #region Public Functions

        /// <summary>
        /// Only the mapping and enable target changes. The opened device and OriginalScreenSettings
        /// stay as they are, and no search is repeated.
        /// </summary>
        public void SetToScreen(ScreenSettings newScreenSettings)
        {
            PriroraAssert.Assert(newScreenSettings != null, "SetToScreen was given invalid ScreenSettings");
            ScreenSettings = newScreenSettings;
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "SetToScreen {0} Pos:({1},{2})",
                ScreenSettings.Name, ScreenSettings.Bounds.X, ScreenSettings.Bounds.Y);
        }

        /// <summary>
        /// Stop interpreting touch events from digitizers
        /// </summary>
        /// <param name="isDeviceIdInStandby">Boolean indicating whether touch should be ignored</param>
        public void SetIgnoreTouch(bool isDeviceIdInStandby)
        {
            // Clearing the flag does not release ids already in m_ignoredTouchIds. Those touches
            // stay suppressed until their up contacts arrive.
            IgnoringTouch = isDeviceIdInStandby;
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "HidMultiTouchDriver set to ignore touch {0}", isDeviceIdInStandby);
        }

        /// <summary>
        /// Dumps the driver's state to the console. Each line is prefixed with preamble, and nested
        /// objects get two more spaces of indent.
        /// </summary>
        public void Show(string preamble)
        {
            bool monitorCreated = (null != m_hidMonitor);
            Console.WriteLine("{0}Enabled: {1}", preamble, Enabled);
            Console.WriteLine("{0}Error: {1}", preamble, m_error);
            Console.WriteLine("{0}{1}", preamble, monitorCreated ? "HID monitor: Created." : "HID Monitor: NULL.");
            Console.WriteLine("{0}Process ID: {1}", preamble, m_currentProcessId);
            Console.WriteLine("{0}HID:", preamble);
            Console.WriteLine("{0}IgnoringTouch: {1}", preamble, IgnoringTouch);
            if (monitorCreated && m_hidMonitor.HidDevice != null)
            {
                m_hidMonitor.HidDevice.Show(preamble + "  ");
            }
            else
            {
                Console.WriteLine("{0}  No HID - null.", preamble);
            }

            Console.WriteLine("{0}Touch Devices:", preamble);
            if (0 == m_devices.Count)
            {
                Console.WriteLine("{0}  No touch devices.", preamble);
            }
            else
            {
                foreach (var entry in m_devices)
                {
                    Console.WriteLine("{0}  Id {1}: [{2}]", preamble, entry.Key, entry.Value);
                }
            }

            Console.WriteLine("{0}Original Screen Settings:", preamble);
            OriginalScreenSettings.Show(preamble + "  ");
            Console.WriteLine("{0}Screen Settings:", preamble);
            ScreenSettings.Show(preamble + "  ");
        }

        /// <summary>
        /// Re-enables retries after a failed search and schedules one attempt in five seconds,
        /// whether or not a device is already open.
        /// </summary>
        public void StartDetectTimer()
        {
            m_skipRetrySearch = false;
            m_hidDetectTimer.Change(TimeSpan.FromSeconds(5), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Disarms any pending attempt and stops failed searches from re-arming the timer until
        /// StartDetectTimer is called.
        /// </summary>
        public void StopDetectTimer()
        {
            m_skipRetrySearch = true;
            m_hidDetectTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        #endregion Public Functions
    }

    /// <summary>
    /// Hid multi-touch report.
    /// This does the interpretation of the HID into something actually usable
    /// </summary>
    public class HidMultiTouchReport
    {
        /// <summary>
        /// Every query method passes straight through to this HidDeviceData. Node 0 is read for the
        /// report-level contact count and nodes from 1 upward for each contact.
        /// </summary>
        private readonly HidDeviceData m_HID;
        /// <summary>
        /// Filled by ParseReport through AddContact. Contacts returns this same list, so RemoveAll
        /// in Report changes the report's contents in place.
        /// </summary>
        protected List<TouchContact> m_Contacts = new List<TouchContact>();

        public HidMultiTouchReport(HidDeviceData hid)
        {
            m_HID = hid;
        }

        public int NodeCount
        {
            // ParseReport uses NodeCount - 1 as the number of contact nodes only when the report
            // has no contact count value.
            get { return m_HID.GetNodeCount(); }
        }

        public List<TouchContact> Contacts
        {
            get { return m_Contacts; }
        }

        public void AddContact(TouchContact touchPoint)
        {
            m_Contacts.Add(touchPoint);
        }

        /// <summary>
        /// Returns false when the node lacks the usage. ParseReport relies on that for the contact
        /// count and contact id, but ignores it for the X and Y axes.
        /// </summary>
        public bool GetValue(ushort node, ushort page, ushort usage, out int value)
        {
            return m_HID.GetValue(node, page, usage, out value);
        }

        public bool HasUsage(ushort node, ushort page, ushort usage)
        {
            return m_HID.HasUsage(node, page, usage);
        }

        /// <summary>
        /// Gives the usage's minimum and maximum, which ParseReport subtracts to get each axis's
        /// range.
        /// </summary>
        public bool GetRange(ushort node, ushort page, ushort usage, out int min, out int max)
        {
            return m_HID.GetRange(node, page, usage, out min, out max);
        }

        /// <summary>
        /// Test if given usage is supported
        /// </summary>
        /// <param name="node"></param>
        /// <param name="page">usage page</param>
        /// <param name="usage">controller usage</param>
        /// <returns>If device supports the supplied usage</returns>
        public bool Supports(ushort node, ushort page, ushort usage)
        {
            return m_HID.Supports(node, page, usage);
        }
    }
}
