/*
 * Keeps one shared registry that ties each caller-supplied delegate to two WMI event watchers on
 * root\CIMV2, one for creation and one for deletion of Win32_USBControllerdevice instances.
 * AddUSBHandler builds and starts both watchers at once, so the delegate starts receiving events
 * before the call returns. RemoveUSBHandler stops and disposes them and drops the entry. Watcher
 * setup errors are traced, not thrown. Inside a handler, the public helpers read the event args:
 * GetEventType tells attach from detach, GetDeviceId pulls the device id, and GetVidPid parses
 * vendor and product numbers from that id.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Management;

    /// <summary>
    /// Singleton of itself, so every caller shares one registry.
    /// </summary>
    public class UsbEventHandler : Singleton<UsbEventHandler>
    {
        public enum eEventType
        {
            Attach,
            Detach,
            Unknown
        }

        private const string AttachEvent = "__InstanceCreationEvent";

        private const string DetachEvent = "__InstanceDeletionEvent";

        private const string Scope = "root\\CIMV2";

        /// <summary>
        /// WQL filter that keeps only events whose target is a USB controller-to-device
        /// association.
        /// </summary>
        private const string Condition = "TargetInstance ISA 'Win32_USBControllerdevice'";

        /// <summary>
        /// The TraceSource.
        /// </summary>
        private static readonly TraceSource Trace = new TraceSource("UsbEventHandler");

        /// <summary>
        /// Keyed by delegate, and delegates compare equal when their target and method match, so
        /// registering the same method on the same object twice counts as a duplicate.
        /// </summary>
        private readonly Dictionary<UsbHandler, UsbEventHandlerData> usbDict = new Dictionary<UsbHandler, UsbEventHandlerData>();

        public delegate void UsbHandler(object sender, EventArrivedEventArgs e);

        public void AddUSBHandler(UsbHandler handle)
        {
            // The duplicate check runs before any watcher is created, so a rejected call leaves no
            // running watchers behind.
            if (this.usbDict.ContainsKey(handle))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }
            var data = new UsbEventHandlerData(InitializeAttachEvent(handle), InitializeDetachEvent(handle));

            this.usbDict.Add(handle, data);
        }

        public void RemoveUSBHandler(UsbHandler handle)
        {
            // Removing a delegate that was never added, or was already removed, does nothing.
            if (!this.usbDict.ContainsKey(handle))
            {
                return;
            }

            var data = this.usbDict[handle];

            // A watcher that failed to initialize is stored as null and has nothing to stop.
            if (data.AttEventWatcher != null)
            {
                data.AttEventWatcher.Stop();
                data.AttEventWatcher.Dispose();
            }

            if (data.DetEventWatcher != null)
            {
                data.DetEventWatcher.Stop();
                data.DetEventWatcher.Dispose();
            }

            this.usbDict.Remove(handle);
        }

        /// <summary>
        /// Initializes the attach event.
        /// </summary>
        /// <param name="handleDeviceChange">The event handeler to be called.</param>
        private static ManagementEventWatcher InitializeAttachEvent(UsbHandler handleDeviceChange)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                var scope = new ManagementScope(Scope);

                // Asks WMI to enable the caller's privileges on the connection the watcher uses.
                scope.Options.EnablePrivileges = true;

                // Query to detect a new USB device
                var query = new WqlEventQuery
                {
                    EventClassName = AttachEvent,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = Condition,
                };

                watcher = new ManagementEventWatcher(scope, query);

                // The caller's delegate has the same signature as EventArrivedEventHandler, so it
                // is wrapped directly and receives the raw event args.
                watcher.EventArrived += new EventArrivedEventHandler(handleDeviceChange);

                watcher.Start();
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", e.Message);
                // If construction succeeded and a later step threw, the stopped watcher is still
                // returned, not null.
                if (watcher != null)
                {
                    watcher.Stop();
                }
            }

            return watcher;
        }

        /// <summary>
        /// Same setup as the attach watcher; only the event class differs, selecting deletion
        /// instead of creation.
        /// </summary>
        private static ManagementEventWatcher InitializeDetachEvent(UsbHandler handle)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                var scope = new ManagementScope(Scope);

                scope.Options.EnablePrivileges = true;

                // Query to detect a removed USB device
                var query = new WqlEventQuery
                {
                    EventClassName = DetachEvent,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = Condition,
                };

                watcher = new ManagementEventWatcher(scope, query);

                watcher.EventArrived += new EventArrivedEventHandler(handle);

                watcher.Start();
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", e.Message);
                if (watcher != null)
                {
                    watcher.Stop();
                }
            }

            return watcher;
        }

        /// <summary>
        /// Gets the device id.
        /// </summary>
        /// <param name="e">The args.</param>
        /// <returns></returns>
        public string GetDeviceId(EventArrivedEventArgs e)
        {
            var temp = e.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;

            if (temp == null)
            {
                return null;
            }

            // Dependent holds an object path text whose key part looks like
            // DeviceID="USB\VID_1234&PID_ABCD\5".
            string dependent = temp.Properties["Dependent"].Value.ToString();

            int i = dependent.IndexOf("DeviceID=", StringComparison.Ordinal);
            if (i < 0)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to get USB Device ID");
                // The "Not found" marker has no VID_ in it, so GetVidPid turns it into 0 and 0.
                return "Not found";
            }

            // Keeps everything after DeviceID= and strips the surrounding quotes, giving
            // USB\VID_1234&PID_ABCD\5 for the example above.
            return dependent.Substring(i + "DeviceID=".Length).Trim('\"');
        }

        public void GetVidPid(EventArrivedEventArgs e, out int vid, out int pid)
        {
            var id = this.GetDeviceId(e);

            try
            {
                // Each number is the four characters after its tag, read as hex: for
                // USB\VID_1234&PID_ABCD\5 this gives vid 4660 and pid 43981.
                int i = id.IndexOf("VID_", StringComparison.Ordinal);
                int j = id.IndexOf("PID_", StringComparison.Ordinal);

                if (i < 0 || j < 0)
                {
                    vid = pid = 0;
                    return;
                }

                vid = int.Parse(id.Substring(i + "VID_".Length, 4), NumberStyles.HexNumber);
                pid = int.Parse(id.Substring(j + "PID_".Length, 4), NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                // A null id, an id too short for four digits, or non-hex digits all throw here and
                // end as 0 and 0, the same as a missing tag.
                vid = pid = 0;
            }
        }

        public eEventType GetEventType(EventArrivedEventArgs e)
        {
            eEventType result;
            // __CLASS holds the name of the event class that fired, so a single delegate fed by
            // both watchers can tell attach from detach.
            switch (e.NewEvent.SystemProperties["__CLASS"].Value.ToString())
            {
                case AttachEvent:
                    result = eEventType.Attach;
                    break;

                case DetachEvent:
                    result = eEventType.Detach;
                    break;

                default:
                    result = eEventType.Unknown;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Holds the two watchers built for one delegate; either may be null when its setup failed
        /// before construction.
        /// </summary>
        private class UsbEventHandlerData
        {
            public UsbEventHandlerData(ManagementEventWatcher attEventWatcher, ManagementEventWatcher detEventWatcher)
            {
                this.DetEventWatcher = detEventWatcher;
                this.AttEventWatcher = attEventWatcher;
            }
            public ManagementEventWatcher AttEventWatcher { get; private set; }

            public ManagementEventWatcher DetEventWatcher { get; private set; }
        }
    }
}
