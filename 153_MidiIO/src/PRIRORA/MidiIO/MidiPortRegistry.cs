using System.Collections.Generic;
using System.Threading;

using PRIRORA.UtilsLib;

namespace PRIRORA.MidiIO
{
    /// <summary>
    /// Public interface to the source and destination UID providers.
    /// </summary>
    public sealed class MidiPortRegistry : Singleton<MidiPortRegistry>
    {
        /// <summary>
        /// Static and never reset, so uids stay unique across instances; the increment is
        /// atomic, so concurrent callers get distinct uids.
        /// </summary>
        private static int AddressCounter; //these provide internal port uids
        private readonly Dictionary<int, IMidiPort> ports = new Dictionary<int, IMidiPort>();

        public MidiPortRegistry() { }

        /// <summary>
        /// Request new source UID for new port
        /// </summary>
        public int RequestNewPortUid() { return Interlocked.Increment(ref AddressCounter) - 1; }

        /// <summary>
        /// Returns false and keeps the existing entry when the uid is already taken.
        /// </summary>
        public bool Register(IMidiPort port)
        {
            int uid = port.Uid;

            lock (ports)
            {
                if (ports.ContainsKey(uid))
                    return false;
                ports.Add(uid, port);
                return true;
            }
        }

        /// <summary>
        /// Returns false when the uid was never registered.
        /// </summary>
        public bool Deregister(int uid)
        {
            lock (ports)
            {
                if (!ports.ContainsKey(uid))
                    return false;
                ports.Remove(uid);
                return true;
            }
        }

        public IMidiPort Lookup(int uid)
        {
            // Returns null for an unknown uid instead of throwing.
            lock (ports) return ports.ContainsKey(uid) ? ports[uid] : null;
        }
    }
}
