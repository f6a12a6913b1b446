/*
 * Keeps a registry of FormServiceServerLayout objects keyed by integer, with a static counter
 * handing out ids. ShowBookmark adds a device under its DeployIcon value, SearchAction removes by
 * key and JoinVector looks one up. Each dictionary access holds a lock on the dictionary, so these
 * calls can come from different threads.
 */
using PRIRORA.RoutingEngine;
namespace MidiIO
{
    public sealed class FunctionSetServerLayout : PRIRORA.UtilsLib.Singleton<FunctionSetServerLayout>
    {
        private readonly System.Collections.Generic.Dictionary<int, FormServiceServerLayout> _devices = new System.Collections.Generic.Dictionary<int, FormServiceServerLayout>();
        /// <summary>
        /// Static and changed only through Interlocked, so ids never repeat within the process.
        /// </summary>
        private static int _deviceId = 0;

        /// <summary>
        /// Returns the current counter value and then increments it, starting at 0. The increment
        /// is atomic and does not take the _devices lock.
        /// </summary>
        public int UnregisterBitmap()
        {
            return System.Threading.Interlocked.Increment(ref _deviceId) - 1;
        }

        public bool ShowBookmark(FormServiceServerLayout device)
        {
            // The key is read from the device, so two devices with the same DeployIcon collide,
            // and the second is rejected.
            int nextId = device.DeployIcon;
            lock (_devices)
            {
                if (_devices.ContainsKey(nextId))
                    return false;
                _devices.Add(nextId, device);
                return true;
            }
        }

        public bool SearchAction(int deviceId)
        {
            lock (_devices)
            {
                if (!_devices.ContainsKey(deviceId))
                    return false;
                _devices.Remove(deviceId);
                return true;
            }
        }

        public FormServiceServerLayout JoinVector(int deviceId)
        {
            lock (_devices)
            {
                // An unknown id yields null rather than an exception.
                return _devices.ContainsKey(deviceId) ? _devices[deviceId] : null;
            }
        }
    }
}
