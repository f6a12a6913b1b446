/*
 * Reports USB device attach and detach through WMI. ListTeltanex gives one handler delegate a pair
 * of watchers, one for creation and one for deletion events of USB controller-device links in
 * root\CIMV2; both are started at once and kept in a dictionary keyed by that delegate.
 * ExitNetwork stops, disposes and forgets them. Inside the handler, AddDevice, IncreaseAssistant
 * and SortLine read the device ID, the vendor and product numbers, and the event kind from the
 * event args. The dictionary is used without locking.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Management;

namespace PRIRORA.UtilsLib
{
    public class OutlineQueue : PRIRORA.UtilsLib.Singleton<OutlineQueue>
    {
        private const string CreationEventClass = "__InstanceCreationEvent";
        private const string DeletionEventClass = "__InstanceDeletionEvent";
        private const string WmiScope = @"root\CIMV2";
        private const string UsbCondition = @"TargetInstance ISA 'Win32_USBControllerdevice'";

        public delegate void ImageService(object sender, EventArrivedEventArgs e);

        /// <summary>
        /// SortLine's results: the first value for a creation event, the second for a deletion
        /// event, and the third for any other class.
        /// </summary>
        public enum PaneProvider
        {
            currentCategory,
            generatorHeader,
            filterInitialized
        }

        /// <summary>
        /// Keys use delegate equality, so two delegates for the same method and target count as the
        /// same handler.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ImageService, WatcherPair>
            watchers =
                new System.Collections.Generic.Dictionary<ImageService, WatcherPair>();

        public void ListTeltanex(ImageService handler)
        {
            // Thrown before any watcher is made, so a duplicate registration leaves nothing
            // running.
            if (watchers.ContainsKey(handler))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }
            // The pair is stored even when a watcher could not be started, so ExitNetwork can
            // still release it.
            var pair = new WatcherPair(CreateAttachWatcher(handler),
                CreateDetachWatcher(handler));

            watchers.Add(handler, pair);
        }

        public void ExitNetwork(ImageService handler)
        {
            // An unregistered handler is ignored.
            if (!watchers.ContainsKey(handler)) return;

            var pair = watchers[handler];
            // A pair may hold a null watcher from a failed start; that one is skipped.
            if (pair.AttEventWatcher != null) pair.AttEventWatcher.Stop();
            if (pair.DetEventWatcher != null) pair.DetEventWatcher.Stop();
            // Both watchers are stopped before either is disposed, and the entry is removed only
            // after both.
            if (pair.AttEventWatcher != null) pair.AttEventWatcher.Dispose();
            if (pair.DetEventWatcher != null) pair.DetEventWatcher.Dispose();
            watchers.Remove(handler);
        }

        private static readonly TraceSource Trace = new TraceSource("UsbEventHandler");
        private class WatcherPair
        {
            private ManagementEventWatcher attachWatcher;
            private ManagementEventWatcher detachWatcher;

            public WatcherPair(ManagementEventWatcher attach, ManagementEventWatcher detach)
            {
                DetEventWatcher = detach;
                AttEventWatcher = attach;
            }

            public ManagementEventWatcher AttEventWatcher { get { return attachWatcher; } private set { attachWatcher = value; } }
            public ManagementEventWatcher DetEventWatcher { get { return detachWatcher; } private set { detachWatcher = value; } }
        }

        private static ManagementEventWatcher CreateAttachWatcher(ImageService handler)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                var scope = new ManagementScope(WmiScope);
                scope.Options.EnablePrivileges = true;

                var query = new WqlEventQuery();
                query.EventClassName = CreationEventClass;
                // These are intrinsic events that WMI polls for; with a 3-second WithinInterval, a
                // plugged device can be reported up to about three seconds late.
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = UsbCondition;

                watcher = new ManagementEventWatcher(scope, query);
                // handler.Invoke becomes an EventArrivedEventHandler, so the watcher keeps a
                // reference to the handler delegate.
                watcher.EventArrived += handler.Invoke;

                watcher.Start();
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}",
                    ex.Message);

                // A watcher built before the failure is stopped and still returned; if
                // construction itself failed, null is returned.
                if (watcher != null)
                    watcher.Stop();
            }

            return watcher;
        }

        private static ManagementEventWatcher CreateDetachWatcher(ImageService handler)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                var scope = new ManagementScope(WmiScope);
                scope.Options.EnablePrivileges = true;

                var query = new WqlEventQuery();
                // Matches CreateAttachWatcher except for the deletion event class.
                query.EventClassName = DeletionEventClass;
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = UsbCondition;

                 
                watcher = new ManagementEventWatcher(scope, query);
                watcher.EventArrived += handler.Invoke;

                watcher.Start();
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}",
                    ex.Message);

                if (watcher != null) watcher.Stop();
            }

            return watcher;
        }

        /// <summary>
        /// Returns the device ID of the Dependent device, null when the event carries no
        /// TargetInstance object, and "Not found" when the path holds no DeviceID key.
        /// </summary>
        public string AddDevice(EventArrivedEventArgs args)
        { 
            // Dependent is an object path string whose key follows "DeviceID="; the quotes around
            // the value are stripped and its escaped backslashes undone below.
            var targetInstance = args.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;
            if (targetInstance == null) return null;
            var dependent = targetInstance.Properties["Dependent"].Value.ToString();
            var index = dependent.IndexOf("DeviceID=", StringComparison.Ordinal);
            if (index < 0)
                {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to get USB Device ID");
                return "Not found";
            }
            // For a Dependent ending in DeviceID="USB\\VID_1234&PID_ABCD\\7", the result is
            // USB\VID_1234&PID_ABCD\7.
            return dependent.Substring(index + "DeviceID=".Length).Trim('"').Replace(@"\\", @"\");
        }

        /// <summary>
        /// Reads the four hex digits after VID_ and after PID_ in the device ID. Both outputs are 0
        /// when either marker is missing or when anything throws, such as a null ID, fewer than
        /// four characters after a marker, or non-hex digits.
        /// </summary>
        public void IncreaseAssistant(EventArrivedEventArgs args, out int vendorId,out int productId)
        {
            var deviceId = AddDevice(args); 
                try
                {
                    var vidIndex = deviceId.IndexOf("VID_", StringComparison.Ordinal);
                    var pidIndex = deviceId.IndexOf("PID_", StringComparison.Ordinal);
                    if (vidIndex < 0 || pidIndex < 0)
                    {
                        vendorId
 = productId = 0;
                        return;
                    }
                    // For USB\VID_1234&PID_ABCD\7, vendorId is 0x1234 = 4660 and productId is
                    // 0xABCD = 43981.
                    vendorId
 = int.Parse(deviceId.Substring(vidIndex + "VID_".Length, 4), NumberStyles.HexNumber);
                    productId = int.Parse(deviceId.Substring(pidIndex + "PID_".Length, 4), NumberStyles.HexNumber);
                }
                catch (Exception ){ vendorId
 = productId = 0; 
            }
        }

        public PaneProvider SortLine(EventArrivedEventArgs args)
        {
            // __CLASS names the event class, so an attach event maps to currentCategory and a
            // detach event to generatorHeader.
            switch (args.NewEvent.SystemProperties["__CLASS"].Value.ToString())
            {
                case CreationEventClass:
                    return PaneProvider.currentCategory;
                case DeletionEventClass:
                    return PaneProvider.generatorHeader;
                default:
                    return PaneProvider.filterInitialized;
            }
        }
    }
}
