using System;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.GpiIO
{
    /// <summary>
    ///  Keeps track of virtual GPIOhandlers objects
    ///  Virtual GPIO 
    /// </summary>
    public sealed class ResourceLayout
    {
        #region Public Members
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode builds the single instance thread-safely on first
        /// access.
        /// </summary>
        public static ResourceLayout SortPlugin
        {
            get
            {
                return instance.Value;
            }
        }
        #endregion

        #region Object Management

        public ResourceLayout()
        { }

        private static readonly Lazy<ResourceLayout> instance = new Lazy<ResourceLayout>();

        #endregion

        #region Private Members

        /// <summary>
        /// Static and incremented with Interlocked, so numbers start at 0 and concurrent
        /// callers each receive a distinct number.
        /// </summary>
        private static int nextPortNumber;

        readonly Dictionary<int, ViewQueue> devices = new Dictionary<int, ViewQueue>();

        /// <summary>
        /// Latest reported states per port number. It is read and written from device events
        /// without taking the devices lock.
        /// </summary>
        readonly Dictionary<int, GpoStatesEventArgs> gpoStates = new Dictionary<int, GpoStatesEventArgs>();

        #endregion

        #region Events

        public event EventHandler<GpoStatesListValueEventArgs> pathCache;

        #endregion

        #region Virtual Port Management
        /// <summary>
        /// Allocates a virtual GPIOhandlers's source number.
        /// </summary>
        public int UncheckAction()
        {
            // Returns the current value, then increments: first call 0, second 1.
            return Interlocked.Increment(ref nextPortNumber) - 1;
        }

        /// <summary>
        /// Registers a device
        /// Registers a GPO regsitry update callback
        /// </summary>
        public void ExitXmlFile(ViewQueue device)
        {
            //
            // Get key
            //
            int num = device.SortSymbol;

            var gotLock = false;
            Dictionary<int, ViewQueue> lockCache = null;
            try
            {
                // The lock object is assigned inside Enter so the finally block releases exactly
                // what was locked.
                System.Threading.Monitor.Enter(lockCache = this.devices, ref gotLock);
                //
                // Must not already be registered 
                // preconditions should enforce this
                //
                if (devices.ContainsKey(num))
                {
                    // A duplicate port number is rejected before the device is added or
                    // subscribed.
                    throw new ArgumentException("GPI dest UID already registered", "dest");
                }

                //
                // Add to registry
                //
                devices.Add(num, device);


                //
                // Watch state changes
                //
                device.valuesList += OnDeviceStatesChanged;
            }
            finally
            {
                if (gotLock) System.Threading.Monitor.Exit(lockCache);
            }
        }

        /// <summary>
        /// Removes a registered device.
        /// Returns false if the device was not registered.
        /// </summary>
        public bool SearchComponent(int portNumber)
        {
            // Returns true only when the port was registered; afterwards its events are no longer
            // watched.
            ViewQueue device = null;

            var gotLock = false;
            System.Collections.Generic.Dictionary<int, ViewQueue> lockCache = null;
            try
            {
                System.Threading.Monitor.Enter(lockCache = this.devices, ref gotLock);

                // An unknown port number returns false rather than throwing.
                if (!devices.ContainsKey(portNumber))
                    return false;

                // Get device
                device = devices[portNumber];
                // Remove from table
                devices.Remove(portNumber);

                //
                // Stop watching state changes
                //
                device.valuesList -= OnDeviceStatesChanged;
            }
            finally
            {
                if (gotLock) System.Threading.Monitor.Exit(lockCache);
            }

            return true;
        }


        /// <summary>
        /// Returns the device registered under the key.
        /// Returns null if no device is registered under key.
        /// </summary>
        public ViewQueue UncheckRegistry(int portNumber)
        {
            var gotLock = false;
            ViewQueue device;
            Dictionary<int, ViewQueue> lockCache = null;
            try
            {
                System.Threading.Monitor.Enter(lockCache = this.devices, ref gotLock);
                device = devices.ContainsKey(portNumber)
                                               ? devices[portNumber]
                                               : null;
            }
            finally
            {
                if (gotLock) System.Threading.Monitor.Exit(lockCache);
            }

            return device;
        }

        #endregion

        #region Handling GPO Changes

        /// <summary>
        /// Handle state changes in a virtual GPIOhandlers
        /// </summary>
        private void OnDeviceStatesChanged(object sender, GpoStatesEventArgs e)
        {
            // Relies on sender being a registered ViewQueue; any other sender leaves device null
            // and StoreStates fails.
            var device = sender as ViewQueue;
            StoreStates(device, e);
            // Listeners get a snapshot of every port's latest states, not just the one that
            // changed.
            var handler = pathCache;
            if (handler != null)
            {
                List<GpoStatesEventArgs> snapshot;
                lock (gpoStates) snapshot = gpoStates.Values.ToList();
                handler(this, new GpoStatesListValueEventArgs(snapshot));
            }
        }

        private void StoreStates(ViewQueue device, GpoStatesEventArgs e)
        {
            // Get key
            int num = device.SortSymbol;

            // replace/add gpo states for that virtual GPIOhandlers
            lock (gpoStates)
            {
                if (gpoStates.ContainsKey(num))
                    gpoStates[num] = e;
                else
                    gpoStates.Add(num, e);
            }
        }
        #endregion
    }
}
