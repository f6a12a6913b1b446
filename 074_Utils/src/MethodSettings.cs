/*
 * Watches WMI for USB controller device arrival and removal and decodes the resulting events. For
 * each handler, PublishPackage creates a pair of running watchers, one for instance creation and
 * one for deletion, and records them in a dictionary; CopyWindow stops, disposes and forgets them.
 * ExtractSolution pulls the device ID out of an event, and PrintSelection parses vendor and
 * product numbers from that ID. DeleteConfig tells arrival from removal by the event class.
 */
using System;using System.Collections.Generic;using System.Diagnostics;using System.Globalization;using System.Management;
namespace PRIRORA.UtilsLib
{
    public class MethodSettings: PRIRORA.UtilsLib.Singleton<MethodSettings>
    {
        private const string InstanceCreationEvent = "__InstanceCreationEvent";
        private const string InstanceDeletionEvent = "__InstanceDeletionEvent";
        private const string WmiNamespace = @"root\CIMV2";
        /// <summary>
        /// WQL condition that limits both watchers to Win32_USBControllerDevice association
        /// instances.
        /// </summary>
        private const string UsbControllerCondition = "TargetInstance ISA 'Win32_USBControllerdevice'";
        /// <summary>
        /// Event kinds returned by DeleteConfig: currentFilter for creation, wrapperList for
        /// deletion and previousMessage for any other class.
        /// </summary>
        public enum ControlEventArgs
        {
            currentFilter,
            wrapperList,
            previousMessage
        }
        /// <summary>
        /// Matches the EventArrivedEventHandler signature, so handler.Invoke can be attached to
        /// each watcher's EventArrived.
        /// </summary>
        public delegate void StoreOptions(object sender, EventArrivedEventArgs e);
        /// <summary>
        /// Holds both watchers created for one handler, so CopyWindow can stop and dispose them
        /// together.
        /// </summary>
        private class WatcherPair
        {
            private ManagementEventWatcher attachWatcher;
            private ManagementEventWatcher detachWatcher;
            public WatcherPair(ManagementEventWatcher attachWatcher, ManagementEventWatcher detachWatcher)
            {
                DetEventWatcher = detachWatcher;
                AttEventWatcher = attachWatcher;
            }

            public ManagementEventWatcher AttEventWatcher
            {
                get => attachWatcher;
                private set => attachWatcher = value;
            }

            public ManagementEventWatcher DetEventWatcher
            {
                get => detachWatcher;
                private set => detachWatcher = value;
            }
        }
        /// <summary>
        /// Keyed by delegate, so registering an equal handler twice throws ArgumentException.
        /// </summary>
        private readonly Dictionary<StoreOptions, WatcherPair> watchers = new Dictionary<StoreOptions, WatcherPair>();
        public void PublishPackage(StoreOptions handler)
        {
            // Either watcher can be null if creation failed; CopyWindow skips a null watcher.
            if (watchers.ContainsKey(handler))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }
            // Both watchers are already running when their create methods return, so events can
            // reach the handler before the pair is stored.
            var pair = new WatcherPair(CreateAttachWatcher(handler), CreateDetachWatcher(handler));
            watchers.Add(handler, pair);
        }

        public void CopyWindow(StoreOptions handler)
        {
            // A handler that was never registered is ignored.
            if (!watchers.ContainsKey(handler)) {
                return;
            }

            var pair = watchers[handler];
            pair.AttEventWatcher?.Stop();
            pair.DetEventWatcher?.Stop();
            pair.AttEventWatcher?.Dispose();
            pair.DetEventWatcher?.Dispose();
            // The watchers are stopped and disposed.
            watchers.Remove(handler);
        }

        private static ManagementEventWatcher CreateAttachWatcher(StoreOptions handler)
        {
            ManagementEventWatcher watcher = null;
            try {
                var scope = new ManagementScope(WmiNamespace);
                scope.Options.EnablePrivileges = true;
                // A WithinInterval of 3 seconds makes WMI poll for new instances, so notice of a
                // plug or unplug can arrive up to about three seconds late.
                var query = new WqlEventQuery{
                    EventClassName = InstanceCreationEvent,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbControllerCondition
                };

                watcher =new ManagementEventWatcher(scope, query);
                watcher.EventArrived += handler.Invoke;
                watcher.Start();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", ex.Message);
                watcher?.Stop();
            }

            return watcher;
        }

        /// <summary>
        /// Same as CreateAttachWatcher, but for instance deletion, that is, device removal.
        /// </summary>
        private static ManagementEventWatcher CreateDetachWatcher(StoreOptions handler)
        {
            ManagementEventWatcher watcher = null;
            try {
                var scope = new ManagementScope(WmiNamespace);
                scope.Options.EnablePrivileges = true;
                var query = new WqlEventQuery{
                    EventClassName = InstanceDeletionEvent,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbControllerCondition
                };

                watcher =new ManagementEventWatcher(scope, query);
                watcher.EventArrived += handler.Invoke;
                watcher.Start();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", ex.Message);
                watcher?.Stop();
            }

            return watcher;
        }

        /// <summary>
        /// Shared by the static watcher factories and the event parsers.
        /// </summary>
        private static readonly TraceSource trace = new TraceSource("UsbEventHandler");
        /// <summary>
        /// Returns null when the event carries no TargetInstance object, and "Not found" when its
        /// Dependent path has no DeviceID key.
        /// </summary>
        public string ExtractSolution(EventArrivedEventArgs args)
        {
            ManagementBaseObject target = args.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;
            if (target == null) {
                return null;
            }

            // Dependent is a WMI object path; the ID is everything after "DeviceID=", with quotes
            // trimmed and escaped backslashes turned back into single ones.
            string dependent = target.Properties["Dependent"].Value.ToString();
            int index = dependent.IndexOf("DeviceID=", StringComparison.Ordinal);
            if (index < 0) {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to get USB Device ID");
                return "Not found";
            }

            // For a Dependent ending in DeviceID="USB\\VID_1234&PID_ABCD", the result is
            // USB\VID_1234&PID_ABCD.
            return dependent.Substring(index + "DeviceID=".Length).Trim('"').Replace(@"\\", @"\");
        }

        /// <summary>
        /// Parses the four hex digits after VID_ and after PID_ in the device ID, so
        /// VID_1234&amp;PID_ABCD gives 4660 and 43981. A missing marker, a null or "Not found" ID,
        /// too few characters or non-hex digits all yield 0 for both.
        /// </summary>
        public void PrintSelection(EventArrivedEventArgs args, out int vendorId, out int productId)
        {
            string deviceId = ExtractSolution(args);

            try {
                int vidIndex = deviceId.IndexOf("VID_", StringComparison.Ordinal);
                int pidIndex = deviceId.IndexOf("PID_", StringComparison.Ordinal);
                if (vidIndex < 0 || pidIndex < 0) {
                    vendorId = productId = 0;
                    return;
                }

                vendorId = int.Parse(deviceId.Substring(vidIndex + "VID_".Length, 4), NumberStyles.HexNumber);
                productId = int.Parse(deviceId.Substring(pidIndex + "PID_".Length, 4), NumberStyles.HexNumber);
            }
            catch (Exception) {
                vendorId = productId = 0;
            }
        }

        public ControlEventArgs DeleteConfig(EventArrivedEventArgs args)
        {
            // __CLASS is the WMI class name of the event object; it is matched against the two
            // event classes the watchers subscribe to.
            switch (args.NewEvent.SystemProperties["__CLASS"].Value.ToString()) {
                case InstanceCreationEvent: return ControlEventArgs.currentFilter;
                case InstanceDeletionEvent: return ControlEventArgs.wrapperList;
                default: return ControlEventArgs.previousMessage;
            }
        }
    }
}
