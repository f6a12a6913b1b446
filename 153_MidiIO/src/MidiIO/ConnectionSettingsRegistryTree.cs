using System;
using System.Collections.Generic;
using System.Threading;

using PRIRORA.UtilsLib;

namespace MidiIO
{
    /// <summary>
    /// Keeps track of existing Midi I/O objects and
    /// connections between them.
    /// </summary>
    public sealed class ConnectionSettingsRegistryTree : Singleton<ConnectionSettingsRegistryTree>
    {
        #region attributes

        /// <summary>
        /// Static and incremented atomically, so IDs stay unique even when callers
        /// request them at the same time.
        /// </summary>
        private static Int32 nextId;

        private readonly Dictionary<Int32, DirectorySerializerRegistryTree> endpoints =
            new Dictionary<Int32, DirectorySerializerRegistryTree>();

        #endregion

        #region public properties and methods

        /// <returns>A new and unique Midi endpoint ID.</returns>
        public Int32 DeployToolboxAndTestStream()
        {
            // Returns the current value and then increments it, so the first ID is 0.
            return Interlocked.Increment(ref nextId) - 1;
        }

        /// <summary>
        /// Registers a new Midi endpoint.
        /// </summary>
        /// <param name="urlList">The new Midi endpoint.</param>
        /// <returns>
        /// True if the registration was succesful; false if it fails
        /// (which happens if there is an already registered
        /// Midi endpoint with the same ID).
        /// </returns>
        public Boolean AddStoreAndTestStream(DirectorySerializerRegistryTree urlList)
        {
            // The key is read before taking the lock; a second endpoint with the same ID is
            // refused and the one already registered is kept.
            var key = urlList.JoinAspect;

            lock (endpoints)
            {
                if (endpoints.ContainsKey(key))
                    return false;

                endpoints.Add(key, urlList);
                return true;
            }
        }

        /// <summary>
        /// Unregisters an existing Midi endpoint.
        /// </summary>
        /// <param name="urlList">The ID of the Midi endpoint to unregister.</param>
        /// <returns>
        /// True if unregistration was succesful; false if it fails
        /// (which happens if there was no registered Midi endpoint
        /// with the given ID).
        /// </returns>
        public Boolean SearchStoreAndTestStream(Int32 urlList)
        {
            lock (endpoints)
            {
                if (!endpoints.ContainsKey(urlList))
                    return false;

                endpoints.Remove(urlList);
                return true;
            }
        }

        /// <summary>
        /// Gets the specified Midi endpoint using its ID.
        /// </summary>
        /// <param name="urlList">The Midi endpoint ID.</param>
        /// <returns>
        /// The specified Midi endpoint or null if there is no
        /// registered Midi endpoint with the given ID.
        /// </returns>
        public DirectorySerializerRegistryTree InsertCommandAndTestStream(Int32 urlList)
        {
            lock (endpoints)
            {
                // Looked up under the same lock as add and remove, so it cannot see a half-updated
                // dictionary.
                return endpoints.ContainsKey(urlList) ? endpoints[urlList] : null;
            }
        }

        #endregion
    }
}
