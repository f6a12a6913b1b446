/*
 * Watches WMI for USB controller-device arrival and removal, and decodes the events that result.
 * ProcessProcess builds a pair of ManagementEventWatcher objects for one handler on root\CIMV2,
 * listening for creation and deletion events of Win32_USBControllerdevice, and forwards each event
 * to that handler. AttachToolbox stops, disposes and forgets the pair. Inside a handler,
 * CheckAddin extracts the device ID, UnregisterXmlFile parses the vendor and product IDs from it,
 * and ConnectToolbar tells arrival from removal. Watcher failures are written to the
 * "UsbEventHandler" trace source rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class AspectManager : Singleton<AspectManager>
    {
        /// <summary>
        /// Event kind returned by ConnectToolbar: lastLine for creation, userDataID for deletion,
        /// fontID for any other class.
        /// </summary>
        public enum Registry
        {
            lastLine, userDataID, fontID
        }

        private const string CreationEventClass = "__InstanceCreationEvent";
        private const string DeletionEventClass = "__InstanceDeletionEvent";
        private const string WmiNamespace = "root\\CIMV2";
        private const string UsbCondition = "TargetInstance ISA 'Win32_USBControllerdevice'";
        private static readonly TraceSource trace = new TraceSource("UsbEventHandler");

        public delegate void FileOptions(object sender, EventArrivedEventArgs e);

        /// <summary>
        /// Keyed by handler, so registering the same handler twice throws ArgumentException.
        /// </summary>
        private readonly Dictionary<FileOptions, WatcherPair> watchers = new Dictionary<FileOptions, WatcherPair>();

        public void ProcessProcess(FileOptions handler)
        {
            // Checked before any watcher is created, because the factories start their watchers.
            // Without this check, those watchers would keep running unreferenced when Add throws.
            if (watchers.ContainsKey(handler))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }
            // Either watcher may be null if construction failed, or present but stopped if Start
            // failed. The pair is stored anyway.
            WatcherPair package = new WatcherPair(CreateAttachWatcher(handler), CreateDetachWatcher(handler));
            watchers.Add(handler, package);
        }

        public void AttachToolbox(FileOptions handler)
        {
            if (watchers.ContainsKey(handler))
            {
                // The null-conditional calls cover watchers that could not be constructed. A
                // handler that was never registered is ignored.
                WatcherPair package = watchers[handler];
                package.AttEventWatcher?.Stop();
                package.DetEventWatcher?.Stop();
                package.AttEventWatcher?.Dispose();
                package.DetEventWatcher?.Dispose();
                watchers.Remove(handler);
            }
        }

        private static ManagementEventWatcher CreateAttachWatcher(FileOptions handler)
        {
            ManagementEventWatcher row = null;
            try
            {
                ManagementScope scope = new ManagementScope(WmiNamespace) {Options = {EnablePrivileges = true}};

                // A WithinInterval of 3 seconds makes WMI poll for instance changes, so an event
                // can reach the handler up to about 3 seconds late.
                WqlEventQuery query = new WqlEventQuery()
                {
                    EventClassName = CreationEventClass,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbCondition
                };

                row = new ManagementEventWatcher(scope, query);
                // handler.Invoke converts the custom delegate to the EventArrived delegate type,
                // so the handler receives the watcher as sender.
                row.EventArrived += handler.Invoke;
                row.Start();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", ex.Message);
                // Only a watcher that was constructed can be stopped. If the constructor threw,
                // null is returned.
                if (row != null)
                {
                    row.Stop();
                }
            }
            return row;
        }

        private static ManagementEventWatcher CreateDetachWatcher(FileOptions handler)
        {
            ManagementEventWatcher row = null;
            try
            {
                ManagementScope scope = new ManagementScope(WmiNamespace) {Options = {EnablePrivileges = true}};

                WqlEventQuery query = new WqlEventQuery()
                {
                    EventClassName = DeletionEventClass,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbCondition
                };

                row = new ManagementEventWatcher(scope, query);
                row.EventArrived += handler.Invoke;
                row.Start();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", ex.Message);
                if (row != null)
                {
                    row.Stop();
                }
            }
            return row;
        }

        public string CheckAddin(EventArrivedEventArgs e)
        {
            ManagementBaseObject proc = e.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;
            if (proc == null)
            {
                return null;
            }

            // The Dependent property is a WMI object path ending in DeviceID="..." with doubled
            // backslashes. For example, DeviceID="USB\\VID_1234&PID_ABCD\\5&1" becomes
            // USB\VID_1234&PID_ABCD\5&1 below.
            string candidate = proc.Properties["Dependent"].Value.ToString();

            int index = candidate.IndexOf("DeviceID=", StringComparison.Ordinal);
            if (index < 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to get USB Device ID");
                // Returns this text rather than null, and UnregisterXmlFile treats it as having no
                // VID_ or PID_.
                return "Not found";
            }
            string deviceId = candidate.Substring(index + "DeviceID=".Length);
            return deviceId.Trim('"').Replace(@"\\", @"\");
        }

        public void UnregisterXmlFile(EventArrivedEventArgs e, out int vendorId, out int productId)
        {
            // A null ID makes IndexOf throw, and fewer than four characters after a marker make
            // Substring throw. Both land in the catch and yield zeros.
            string line = CheckAddin(e);
            try
            {
                int vid = line.IndexOf("VID_", StringComparison.Ordinal);
                int pid = line.IndexOf("PID_", StringComparison.Ordinal);
                if (vid < 0 || pid < 0)
                {
                    vendorId = productId = 0;
                    return;
                }

                // Four hex digits follow each marker, for example VID_046D gives 0x046D, which is
                // 1133.
                vendorId = int.Parse(line.Substring(vid + "VID_".Length, 4), NumberStyles.HexNumber);
                productId = int.Parse(line.Substring(pid + "PID_".Length, 4), NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                vendorId = productId = 0;
            }
        }

        public Registry ConnectToolbar(EventArrivedEventArgs e)
        {
            // __CLASS names the event class matched by the watcher that raised the event.
            switch (e.NewEvent.SystemProperties["__CLASS"].Value.ToString())
            {
                case CreationEventClass: return Registry.lastLine;
                case DeletionEventClass: return Registry.userDataID;
            }
            return Registry.fontID;
        }

        #region Nested type: WatcherPair

        private class WatcherPair
        {
            public WatcherPair(ManagementEventWatcher attachWatcher, ManagementEventWatcher detachWatcher)
            {
                DetEventWatcher = detachWatcher;
                AttEventWatcher = attachWatcher;
            }

            public ManagementEventWatcher AttEventWatcher { get; private set; }

            public ManagementEventWatcher DetEventWatcher { get; private set; }
        }
        #endregion
    }
}
