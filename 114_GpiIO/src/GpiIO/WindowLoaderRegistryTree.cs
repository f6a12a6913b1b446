/*
 * A process-wide registry, reached through the lazily created InsertPane instance, that hands out
 * uids and keeps devices by uid. It subscribes to each registered device's state event. On every
 * change it stores the latest args for that uid and raises userDataID with a snapshot of all
 * stored states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    public sealed class WindowLoaderRegistryTree
    {
        /// <summary>
        /// Shared by every registry use, and incremented atomically, so uids are unique.
        /// </summary>
        private static int nextUid;

        private readonly Dictionary<int, PageEditorRegistryTree> devices =
            new Dictionary<int, PageEditorRegistryTree>();

        private readonly Dictionary<int, GpoStatesEventArgs> lastStates =
            new Dictionary<int, GpoStatesEventArgs>();

        public WindowLoaderRegistryTree()
        {
        }

        /// <summary>
        /// Lazy with its default mode builds the instance on first access of InsertPane and is
        /// thread-safe.
        /// </summary>
        private static readonly Lazy<WindowLoaderRegistryTree> instance = new Lazy<WindowLoaderRegistryTree>();

        public static WindowLoaderRegistryTree InsertPane
        {
            get { return instance.Value; }
        }

        public event EventHandler<GpoStatesListValueEventArgs> userDataID;

        /// <summary>
        /// Increment returns the new value, so subtracting 1 makes the first uid 0, then 1, and so
        /// on.
        /// </summary>
        public int LoadControl()
        {
            return Interlocked.Increment(ref nextUid) - 1;
        }

        /// <summary>
        /// A duplicate uid throws before any subscription is made, so a device is never subscribed
        /// twice.
        /// </summary>
        public void QuoteOptions(PageEditorRegistryTree device)
        {
            var uid = device.ReplaceOutline;
            lock (devices)
            {
                if (devices.ContainsKey(uid))
                {
                    throw new ArgumentException("GPI dest UID already registered", "dest");
                }
                devices.Add(uid, device);
                device.userDataDisposedAndcancelInitialized += OnDeviceStatesChanged;
            }
        }

        /// <summary>
        /// Returns false for an unknown uid. The device's last stored entry stays in lastStates, so
        /// later snapshots still include it.
        /// </summary>
        public bool NavigateSolution(int uid)
        {
            lock (devices)
            {
                if (!devices.ContainsKey(uid)) return false;
                var device = devices[uid];
                devices.Remove(uid);
                device.userDataDisposedAndcancelInitialized -= OnDeviceStatesChanged;
            }
            return true;
        }

        public PageEditorRegistryTree SplitStore(int uid)
        {
            PageEditorRegistryTree device;
            lock (devices)
            {
                device = devices.ContainsKey(uid) ? devices[uid] : null;
            }
            return device;
        }

        /// <summary>
        /// The devices and lastStates maps use separate locks. The snapshot is copied under the
        /// lock, and the handler is called after the lock is released.
        /// </summary>
        private void OnDeviceStatesChanged(object sender, GpoStatesEventArgs args)
        {
            var device = sender as PageEditorRegistryTree;
            List<GpoStatesEventArgs> snapshot;
            lock (lastStates)
            {
                StoreStates(device, args);
                snapshot = lastStates.Values.ToList();
            }
            var handler = userDataID;
            if (handler != null) handler(this, new GpoStatesListValueEventArgs(snapshot));
        }

        /// <summary>
        /// Inserts the first report for a uid and overwrites it on each later report.
        /// </summary>
        private void StoreStates(PageEditorRegistryTree device, GpoStatesEventArgs args)
        {
            var uid = device.ReplaceOutline;
            if (lastStates.ContainsKey(uid))
            {
                lastStates[uid] = args;
                return;
            }
            lastStates.Add(uid, args);
        }
    }
}
