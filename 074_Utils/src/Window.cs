/*
 * Watches WMI for USB controller-device creation and deletion events and decodes the data they
 * carry. PublishToolbar gives each caller-supplied handler its own pair of watchers, one for
 * attach and one for detach, stored in a dictionary keyed by that handler. NavigateReference
 * stops, disposes and removes that pair. Inside a handler, ConnectPage tells attach from detach by
 * the event class, PublishPackage pulls the device ID out of the target instance, and
 * DisposeMemory parses vendor and product IDs from that ID. The dictionary is read and changed
 * without any locking.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Management;
    using System.Diagnostics;
    using System.Collections.Generic;

    public class Window : PRIRORA.UtilsLib.Singleton<Window>
    {
        #region Constants

        private const string CreationEventClass = "__InstanceCreationEvent";
        private const string DeletionEventClass = "__InstanceDeletionEvent";
        private const string WmiNamespace = @"root\CIMV2";
        /// <summary>
        /// Both watchers use this condition, which limits events to instances of the USB
        /// controller-device association class; PublishPackage later reads that class's Dependent
        /// property.
        /// </summary>
        private const string UsbControllerCondition = "TargetInstance ISA 'Win32_USBControllerdevice'";

        #endregion

        #region Delegate

        /// <summary>
        /// The signature matches EventArrivedEventHandler, so the create methods can wrap a handler
        /// in one when subscribing it.
        /// </summary>
        public delegate void ReferenceLoader(object sender, EventArrivedEventArgs e);

        #endregion

        #region VariableUsbEventWatcher

        /// <summary>
        /// Delegate equality decides the key, so the same method on the same target registered
        /// twice counts as a duplicate.
        /// </summary>
        private readonly Dictionary<ReferenceLoader, UsbWatchers> userDataCollection = new Dictionary<ReferenceLoader, UsbWatchers>();


        private class UsbWatchers
        {
            public UsbWatchers(ManagementEventWatcher attach, ManagementEventWatcher detach)
            {
                DetEventWatcher = detach;
                AttEventWatcher = attach;
            }

            public ManagementEventWatcher AttEventWatcher { get; private set; }

            public ManagementEventWatcher DetEventWatcher { get; private set; }
        }

        #endregion

        #region Enums

        /// <summary>
        /// ConnectPage returns this: categorySet for an attach event, optionsID for a detach event,
        /// and propStoreHeader for any other event class.
        /// </summary>
        public enum FunctionList
        {
            categorySet = 0,
            optionsID,
            propStoreHeader

        };

        #endregion

        #region USBEventHandler

        // USB eventWatcher
        public Window() { }
        private static readonly TraceSource trace = new TraceSource("UsbEventHandler");

        public void PublishToolbar(ReferenceLoader handler)
        {
            // Either watcher here can be null if creating it failed, or stopped if Start threw.
            // Throws ArgumentException if this handler is already registered.
            if (userDataCollection.ContainsKey(handler))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }
            // The attach watcher is created before the detach watcher, and both are started before
            // the entry is added. Creation errors are traced rather than thrown, so the entry is
            // stored even when a watcher failed.
            UsbWatchers device = new UsbWatchers(CreateAttachWatcher(handler), CreateDetachWatcher(handler));
            userDataCollection.Add(handler, device);
        }

        /// <summary>
        /// Accepts null, which is what a failed creation can leave in the pair.
        /// </summary>
        private static void ReleaseWatcher(ManagementEventWatcher watcher)
        {
            if (watcher != null)
            {
                watcher.Stop();
                watcher.Dispose();
            }
        }

        /// <summary>
        /// An unregistered handler has no effect, so a second call for the same handler does
        /// nothing.
        /// </summary>
        public void NavigateReference(ReferenceLoader handler)
        {
            if (userDataCollection.ContainsKey(handler))
            {
                UsbWatchers manager = userDataCollection[handler];
                ReleaseWatcher(manager.AttEventWatcher);
                ReleaseWatcher(manager.DetEventWatcher);
                userDataCollection.Remove(handler);
            }
        }

        private static ManagementEventWatcher CreateAttachWatcher(ReferenceLoader handler)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                // Create event query to be notified within 3 seconds of 
                // a usb connection
                ManagementScope managementScope = new ManagementScope(WmiNamespace) { Options = { EnablePrivileges = true } };
                var dataQuery = new WqlEventQuery
                {
                    EventClassName = CreationEventClass,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbControllerCondition
                };

                // The handler is subscribed before Start, so it is in place for the first event
                // that arrives.
                watcher = new ManagementEventWatcher(managementScope, dataQuery);
                watcher.EventArrived += new EventArrivedEventHandler(handler);
                watcher.Start();
            }
            catch (Exception ex)
            {
                // On failure the message is traced and the method goes on to return whatever
                // watcher exists, or null if construction itself threw.
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}",  ex.Message);
                if (watcher != null)
                { watcher.Stop(); }
            }

            return watcher;
        }

        /// <summary>
        /// Same steps as CreateAttachWatcher, but this one listens for deletion events.
        /// </summary>
        private static ManagementEventWatcher CreateDetachWatcher(ReferenceLoader handler)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                // Create event query to be notified within 3 seconds of 
                // a usb disconnection
                ManagementScope managementScope = new ManagementScope(WmiNamespace) { Options = { EnablePrivileges = true } };
                var dataQuery = new WqlEventQuery
                {
                    EventClassName = DeletionEventClass,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbControllerCondition
                };

                watcher = new ManagementEventWatcher(managementScope, dataQuery);
                watcher.EventArrived += new EventArrivedEventHandler(handler);
                watcher.Start();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", ex.Message);
                if (watcher != null)
                { watcher.Stop(); }
            }

            return watcher;
        }

        public string PublishPackage(EventArrivedEventArgs e)
        {
            // A missing object, or a value that is not a management object, yields null through
            // the cast.
            var description = e.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;

            if (description == null) { return null; }

            // Get dependent (USB Id) of USB device
            var dependents = description.Properties["Dependent"].Value.ToString();

            // Search for the usb Id
            var usbPort = dependents.IndexOf("DeviceID=", StringComparison.Ordinal);
            // This text comes back when no DeviceID key is present, so the method returns null
            // only when TargetInstance is missing.
            if (usbPort < 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to get USB Device ID");
                return "Not found";
            }

            // Everything after "DeviceID=" is kept, the quotes are trimmed and escaped backslashes
            // are turned back into single ones. Example:
            // ...DeviceID="USB\\VID_046D&PID_C52B\\5" gives USB\VID_046D&PID_C52B\5.
            var usbIdTemp = dependents.Substring(usbPort + "DeviceID=".Length);
            var usbId = usbIdTemp.Trim("\"".ToCharArray()).Replace(@"\\", @"\");

            return usbId;
        }

        public void DisposeMemory(EventArrivedEventArgs e, out int vendorId, out int productId)
        {
            // The result may be null or the not-found text. Null makes IndexOf throw into the
            // catch, and the not-found text has no markers, so both end with zero IDs.
            var collectionValue = PublishPackage(e);
            try
            {
                var portPosition = collectionValue.IndexOf("VID_", StringComparison.Ordinal);
                var psmDeviceId = collectionValue.IndexOf("PID_", StringComparison.Ordinal);

                if (portPosition < 0 || psmDeviceId < 0)
                {
                    vendorId = productId = 0;
                }
                else
                {
                    // Exactly four hex digits are taken after each marker: for
                    // USB\VID_046D&PID_C52B\5, vendorId is 0x046D (1133) and productId is 0xC52B
                    // (50475). Fewer than four remaining characters or non-hex digits throw, and
                    // the catch then sets both IDs to zero.
                    vendorId = int.Parse(collectionValue.Substring(portPosition + "VID_".Length, 4), System.Globalization.NumberStyles.HexNumber);
                    productId = int.Parse(collectionValue.Substring(psmDeviceId + "PID_".Length, 4), System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch (Exception)
            {
                vendorId = productId = 0;
            }
        }

        public FunctionList ConnectPage(EventArrivedEventArgs e)
        {
            FunctionList definePropertyValue;
            // The event object's __CLASS names its event class, which is compared against the two
            // class constants used in the watcher queries.
            PropertyData data = e.NewEvent.SystemProperties["__CLASS"];
            switch (data.Value.ToString())
            {
                case CreationEventClass:
                    definePropertyValue = FunctionList.categorySet;
                    break;
                case DeletionEventClass:
                    definePropertyValue = FunctionList.optionsID;
                    break;
                default:
                    definePropertyValue = FunctionList.propStoreHeader;
                    break;
            }

            return definePropertyValue;
        }
        #endregion
    }
}
