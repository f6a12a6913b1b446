#region Using

using global::System;
using global::System.Diagnostics;
using global::System.Management;
using global::PRIRORA.UtilsLib;
using global::System.Collections.Generic;

#endregion Using
namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Keeps one attach watcher and one detach watcher per handler, so the same handler can later
    /// stop both.
    /// </summary>
    public class ProcessEventArgs : Singleton<ProcessEventArgs>
    {
        /// <summary>
        /// Holds the watcher for inserted devices and the watcher for removed devices.
        /// </summary>
        private class WatcherPair
        {
            private ManagementEventWatcher attachedEventWatcher;
            private ManagementEventWatcher detachedEventWatcher;

            /// <summary>
            /// Either watcher may be null when its creation failed, since the create methods return
            /// null on an early exception.
            /// </summary>
            public WatcherPair(ManagementEventWatcher attachedEventWatcher, ManagementEventWatcher detachedEventWatcher)
            {
                this.detachedEventWatcher = detachedEventWatcher;
                AttEventWatcher = attachedEventWatcher;
            }

            public ManagementEventWatcher AttEventWatcher
            {
                get { return attachedEventWatcher; }
                private set { attachedEventWatcher = value; }
            }

            public ManagementEventWatcher DetEventWatcher
            {
                get { return detachedEventWatcher; }
                private set { detachedEventWatcher = value; }
            }
        }

        /// <summary>
        /// WMI event class raised when a USB device is plugged in.
        /// </summary>
        private const string CreationEventClass = "__InstanceCreationEvent";

        /// <summary>
        /// WMI event class raised when a USB device is unplugged.
        /// </summary>
        private const string DeletionEventClass = "__InstanceDeletionEvent";

        /// <summary>
        /// WMI namespace used by the management scope.
        /// </summary>
        private const string WmiNamespace = @"root\CIMV2";

        /// <summary>
        /// Condition that limits the events to USB controller devices.
        /// </summary>
        private const string UsbControllerCondition = "TargetInstance ISA 'Win32_USBControllerdevice'";

        /// <summary>
        /// The kind of event received.
        /// </summary>
        public enum AssistantToken
        {
            previousCaption = 0,
            url = 1,
            wrapperMap = 2
        }

        /// <summary>
        /// Maps each <see cref="OutlineHelper"/> handler to the two watchers that track a USB device for it.
        /// </summary>
        private readonly Dictionary<OutlineHelper, WatcherPair>
            watchers = new Dictionary<OutlineHelper, WatcherPair>();

        public delegate void OutlineHelper(object sender, EventArrivedEventArgs e);

        private static readonly TraceSource trace = new TraceSource("UsbEventHandler");

        /// <summary>
        /// Public default constructor.
        /// </summary>
        public ProcessEventArgs()
        {
        }

        /// <summary>
        /// Starts the watchers for the given <see cref="OutlineHelper"/> handler and stores them with the handler as the key.
        /// </summary>
        /// <param name="handler"></param>
        public void SaveComponent(OutlineHelper handler)
        {
            if (watchers.ContainsKey(handler))
            {
                throw new ArgumentException("An item with the same key has already been added.");
            }
            var pair = new WatcherPair(CreateAttachWatcher(handler), CreateDetachWatcher(handler));
            watchers.Add(handler, pair);
        }

        /// <summary>
        /// Stops and removes the watchers of the given handler when they are no longer needed.
        /// </summary>
        /// <param name="handler"></param>
        public void DeployActivity(OutlineHelper handler)
        {
            if (watchers.ContainsKey(handler))
            {
                WatcherPair pair = watchers[handler];

                // A watcher that failed to build is stored as null, so stopping it here throws
                // before the entry is removed.
                pair.AttEventWatcher.Stop();
                pair.DetEventWatcher.Stop();
                watchers.Remove(handler);
            }
        }

        private static ManagementEventWatcher CreateAttachWatcher(OutlineHelper handler)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                var scope = new ManagementScope(WmiNamespace);
                // Both watchers build their own scope, so each one connects separately.
                scope.Options.EnablePrivileges = true;

                var query = new WqlEventQuery
                {
                    EventClassName = CreationEventClass,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbControllerCondition
                };

                watcher = new ManagementEventWatcher(scope, query);
                // The handler runs on a WMI callback thread, not on the caller's thread.
                watcher.EventArrived += handler.Invoke;
                watcher.Start();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", e.Message);

                // The watcher is non-null only when the failure came from Start or after it, and
                // the stopped watcher is still returned.
                if (watcher != null)
                    watcher.Stop();
            }
            return watcher;
        }

        private static ManagementEventWatcher CreateDetachWatcher(OutlineHelper handler)
        {
            ManagementEventWatcher watcher = null;
            try
            {
                var scope = new ManagementScope(WmiNamespace);
                scope.Options.EnablePrivileges = true;

                var query = new WqlEventQuery
                {
                    EventClassName = DeletionEventClass,
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = UsbControllerCondition
                };

                watcher = new ManagementEventWatcher(scope, query);
                watcher.EventArrived += handler.Invoke;
                watcher.Start();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception: {0}", e.Message);

                if (watcher != null)
                    watcher.Stop();
            }
            return watcher;
        }

        /// <summary>
        /// Gets the device ID from the target instance of the event, if there is one.
        /// </summary>
        /// <param name="args">The arguments of the received event.</param>
        /// <returns>Null, "Not found" or the device ID.</returns>
        public string EditPage(EventArrivedEventArgs args)
        {
            // TargetInstance is expected to be an embedded Win32_USBControllerDevice object; any
            // other value yields null.
            var target = args.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;
            if (target == null)
                return null;

            // Dependent holds an object path ending in DeviceID="...", so everything after the key
            // is the ID with its quotes.
            string dependent = target.Properties["Dependent"].Value.ToString();
            int index = dependent.IndexOf("DeviceID=", StringComparison.Ordinal);
            if (index < 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to get USB Device ID");
                return "Not found";
            }

            string deviceId = dependent.Substring(index + "DeviceID=".Length);
            // The outer quote characters are trimmed and escaped backslashes inside the path are
            // turned back into single ones.
            return deviceId.Trim('\"').Replace(@"\\", @"\");
        }

        /// <summary>
        /// Reads the vendor and product IDs from the device ID of the event.
        /// </summary>
        /// <param name="args">The arguments of the received event.</param>
        /// <param name="vendorId">The vendor ID, or 0 if it could not be read.</param>
        /// <param name="productId">The product ID, or 0 if it could not be read.</param>
        public void DeploySymbol(EventArrivedEventArgs args, out Int32 vendorId, out Int32 productId)
        {
            // A null or "Not found" result is handled below: null throws and is caught, "Not
            // found" holds no VID_ or PID_ and yields zeros.
            string deviceId = EditPage(args);
            try
            {
                int vendorIndex = deviceId.IndexOf("VID_", StringComparison.Ordinal);
                int productIndex = deviceId.IndexOf("PID_", StringComparison.Ordinal);

                if ((vendorIndex < 0) || (productIndex < 0))
                {
                    vendorId = productId = 0;
                    return;
                }

                // Exactly four hex digits follow each tag, so "VID_046D&PID_C52B" gives vendor
                // 0x046D (1133) and product 0xC52B (50475).
                vendorId = Int32.Parse(deviceId.Substring(vendorIndex + "VID_".Length, 4), System.Globalization.NumberStyles.HexNumber);
                productId = Int32.Parse(deviceId.Substring(productIndex + "PID_".Length, 4), System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                // Any parse or substring failure, such as an ID cut off after the tag, reports
                // both IDs as 0.
                vendorId = productId = 0;
            }
        }

        /// <summary>
        /// Tells which kind of event was received.
        /// </summary>
        /// <param name="args">The arguments of the received event.</param>
        /// <returns>The kind of the event.</returns>
        public AssistantToken DisposeActivator(EventArrivedEventArgs args)
        {
            PropertyData eventClass = args.NewEvent.SystemProperties["__CLASS"];
            // The case labels match the constants used to build the queries, so the event class
            // names and the returned kinds stay in step.
            switch (eventClass.Value.ToString())
            {
                case CreationEventClass:
                    return AssistantToken.previousCaption;

                case DeletionEventClass:
                    return AssistantToken.url;

                default:
                    // Any event class other than creation or deletion maps to wrapperMap.
                    return AssistantToken.wrapperMap;
            }
        }
    }

    /// <summary>
    /// Runs one WMI object query and holds both the collection and its items until disposed.
    /// </summary>
    public class AssemblyDictionary : IDisposable
    {
        private readonly TraceSource trace;
        private readonly ObjectQuery query;
        private ManagementObjectSearcher searcher;
        private ManagementObjectCollection results;
        private readonly List<ManagementObject> resultObjects;

        private Int32 resultCount;
        private Boolean disposed;

        private static Action<ManagementObject> disposeObjectAction;

        public AssemblyDictionary(String queryText, TraceSource traceSource)
        {
            this.trace = traceSource;

            this.query = new ObjectQuery(queryText);
            resultObjects = new List<ManagementObject>();
        }

        ~AssemblyDictionary()
        {
            // The finalizer passes false, which returns at once, so WMI objects are released only
            // by an explicit Dispose.
            ReducePane(false);
        }

        public Int32 ViewEmulator { get { return resultCount; } }
        /// <summary>
        /// Returns null instead of an empty collection when nothing matched or the query failed.
        /// </summary>
        public ManagementObjectCollection FreeSelection { get { return resultCount == 0 ? null : results; } }
        public List<ManagementObject> RebuildForm { get { return resultObjects; } }

        /// <summary>
        /// Calling this twice appends the second result set to the same list and disposes the
        /// earlier searcher and collection before replacing them.
        /// </summary>
        public void OrderSymbol()
        {
            #region Try-Block

            try
            {
                var scope = new ManagementScope(@"\\.\ROOT\cimv2");
                results?.Dispose();
                searcher?.Dispose();
                searcher = new ManagementObjectSearcher(scope, query);

                results = searcher.Get();
                // Count on a ManagementObjectCollection enumerates the results, so the foreach
                // below runs the enumeration again.
                resultCount = results.Count;

                #region If-Block

                if (resultCount != 0)
                {
                    foreach (var o in results)
                        resultObjects.Add(o as ManagementObject);
                }

                #endregion If-Block
            }

            #endregion Try-Block

            #region Catch-Block

            catch (Exception e)
            {
                // On failure the count keeps its previous value, which is 0 on a first run, so the
                // getters report no results.
                trace.TraceEvent(TraceEventType.Error, 0, "WmiQuery.Run() threw {0}", e);
            }

            #endregion Catch-Block
        }

        public void DisconnectEmulator()
        {
            Console.WriteLine(@"***********************************");
            // Printing enumerates the collection again; with no results only the two separator
            // lines appear.
            if (resultCount != 0)
            {
                foreach (var o in results)
                {
                    Console.WriteLine(o.GetText(TextFormat.Mof));
                }
            }
            Console.WriteLine(@"***********************************");
        }

        public override String ToString()
        {
            return query.QueryString + " with " + resultCount + " results";
        }

        #region IDisposable / Disposal Pattern

        protected virtual void ReducePane(Boolean disposing)
        {
            if (!disposing)
                return;
            // Repeat calls return here, so the collection and searcher are disposed once.
            if (disposed)
                return;

            if (resultObjects != null)
            {
                // The delegate is created once and cached in a static field for all instances.
                resultObjects.ForEach(disposeObjectAction ??
                                            (disposeObjectAction = DisposeObject));
            }

            if (results != null)
                results.Dispose();

            if (searcher != null)
                searcher.Dispose();

            disposed = true;
        }

        public void Dispose()
        {
            ReducePane(true);
            // The finalizer does nothing useful after Dispose, so it is skipped.
            GC.SuppressFinalize(this);
        }

        private static void DisposeObject(ManagementObject item)
        {
            item.Dispose ();
        }

        #endregion IDisposable / Disposal Pattern
    }
}
