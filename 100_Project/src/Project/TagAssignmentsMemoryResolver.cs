using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkDatabaseLib;

namespace Project
{
    /// <summary>
    /// Event arguments for tag changes
    /// </summary>
    internal class TagAssignmentsEventArgs : EventArgs
    {
        private string tagName;         //!< The Tag of interest (e.g. RemoteAudioServer1
        private TagAssignmentData data; //!< The data of interest

        /// <summary>
        /// The tagname of interest
        /// </summary>
        public string Tag
        {
            get { return tagName; }
            set { tagName = value; }
        }

        /// <summary>
        /// The data related to that tag
        /// </summary>
        public TagAssignmentData Data
        {
            get { return data; }
            set { data = value; }
        }

    }   // end of class TagAssignmentsEventArgs

    /// <summary>
    /// The dictionary of TagAssignmentData, along with the handlers called when it changes, eg when a server connects 
    /// </summary>
    internal class TagAssignments
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TagAssignments", SourceLevels.Warning);        //!< The trace source for this instance

        public EventHandler<TagAssignmentsEventArgs> OnAddTag;        //!< Called when a new tag is added, indicating we should update the UI
        public EventHandler<TagAssignmentsEventArgs> OnRemoveTag;     //!< Called when a tag is removcd, indicating we should update the UI

        private readonly SortedDictionary<string, TagAssignmentData> tagDictionary = new SortedDictionary<string, TagAssignmentData>();     //!< Dictionay mapping tag to data
        private string localIpAddress;    //!< The IP address of the intrenal operating system

        /// <summary>
        /// Sets the IP address to use for local clients
        /// </summary>
        /// <param name="ipAddress">IP of the machine</param>
        public TagAssignments(string ipAddress)
        {
            localIpAddress = ipAddress;
        }

        /// <summary>
        /// Adds a Tag (if it doesn't contain one already)
        /// </summary>
        /// <param name="data">All the info about the client</param>
        /// <returns>True if added ok</returns>
        public bool AddTag(TagAssignmentData data)
        {
            // Valid slots run from 1 to Server.MaxLocalClientIndex inclusive; casting to long
            // avoids a signed comparison problem.
            if (((long)data.SlotIndex > Server.MaxLocalClientIndex) || (data.SlotIndex == 0))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", data.SlotIndex);
                return false;
            }

            // Determine if this is local or remote machine based on the Network group name
            // Then create a tag name based on whether local / remote, client application type and slot number.
            string tag = CreateTagString(data);

            lock (tagDictionary)
            {
                // The first client to claim a slot keeps it; later duplicates are refused and
                // traced.
                if (tagDictionary.ContainsKey(tag))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "AddTag: Tag {0} is already assigned to {1}", tag, tagDictionary[tag].MachineIpAddr);
                    return false;
                }

                tagDictionary[tag] = data;

                // Notify everyone that we added a tag
                NotifyTagChange(OnAddTag, tag, data);
                // Listeners run inside the lock, so a handler that calls back into this class from
                // another thread can deadlock.
                return true;
            }

        }   // end of AddTag

        /// <summary>
        /// Removes a tag (if there is one)
        /// </summary>
        /// <param name="data">All the info about the client</param>
        /// <returns>True if removed ok</returns>
        public bool RemoveTag(TagAssignmentData data)
        {
            string tag = CreateTagString(data);

            lock (tagDictionary)
            {
                // RemoveTagEdit takes the same lock again, which works because Monitor locks are
                // re-entrant.
                return RemoveTagEdit(tag);
            }

        }   // end of RemoveTag

        /// <summary>
        /// Removes all tags of clients on the given machine
        /// </summary>
        /// <param name="machineIp">The IP address of the machine</param>
        /// <returns>True if any tag was removed</returns>
        public bool RemoveAllTagsWithIp(string machineIp)
        {
            if (string.IsNullOrWhiteSpace(machineIp))
            {
                return false;
            }

            lock (tagDictionary)
            {
                // ToArray takes a copy before removing, and each removal raises OnRemoveTag.
                var tags = tagDictionary.Where(x => x.Value.MachineIpAddr.Equals(machineIp)).ToArray();

                foreach (var tag in tags)
                {
                    RemoveTagEdit(tag.Key);
                }

                return tags.Any();
            }
        }   // end of RemoveAllTagsWithIp

        /// <summary>
        /// Gets the tag name for the client specified by data 
        /// </summary>
        /// <param name="proxyData">The data from the client</param>
        /// <returns>The tag name - empty string if not found</returns>
        public string TagFromClientDetails(ProxyClientDetails proxyData)
        {
            lock (tagDictionary)
            {
                var client = tagDictionary.FirstOrDefault(x => x.Value.AppType == proxyData.Type && x.Value.MachineIpAddr == proxyData.IpAddress);
                // No match gives a default KeyValuePair whose Key is null, hence the empty-string
                // fallback.
                return client.Key ?? string.Empty;
            }

        }   // end of TagFromClientDetails

        /// <summary>
        /// Does keyExists(tag)
        /// </summary>
        /// <param name="tag">The tag name string</param>
        /// <returns>True if the tag name string is listed</returns>
        public bool KeyExists(string tag)
        {
            lock (tagDictionary)
            {
                return tagDictionary.ContainsKey(tag);
            }
        }   // end of KeyExists

        /// <summary>
        /// Regenerates the tags for this computer when its IP address changes
        /// </summary>
        /// <param name="updatedLocalIpAddr">The new IP address</param>
        public void RemakeLocalMachineIpAddressTags(string updatedLocalIpAddr)
        {
            lock (tagDictionary)
            {
                // Only entries that hold the old local IP are rewritten; the keys stay the same
                // because tags do not include the IP.
                var keys = tagDictionary.Where(x => x.Value.MachineIpAddr == localIpAddress).Select(x => x.Key).ToList();

                foreach (var key in keys)
                {
                    var data = tagDictionary[key];
                    // Changes the stored object in place, and no add or remove events are raised.
                    data.MachineIpAddr = updatedLocalIpAddr;
                    trace.TraceEvent(TraceEventType.Warning, 0, "RemakeLocalMachineIpAddressTags: Slot'{0}' -> Client:{1} {2} {3} {4}",
                        key, data.MachineIpAddr, data.AppType, data.SlotIndex, data.NetworkGroupName);
                }
                localIpAddress = updatedLocalIpAddr;

            }
        }   // end of RemakeLocalMachineIpAddressTags

        /// <summary>
        /// Gets the tag name based on the data, to be used as a key for the dictionary, on screen, or in file
        /// </summary>
        /// <param name="data">The data from a (proposed) client</param>
        /// <returns>The tag name that will be used as a key</returns>
        private string CreateTagString(TagAssignmentData data)
        {
            // Local versus remote is decided by network group, not IP, e.g. "LocalAUDIOSERVER2" or
            // "RemoteAUDIOSERVER2".
            bool isLocal = data.NetworkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup());
            string tag = string.Format("{0}{1}{2}", ((isLocal) ? ("Local") : ("Remote")), data.AppType, data.SlotIndex);
            trace.TraceEvent(TraceEventType.Information, 0, "CreateTagString: made {0}", tag);
            return tag;
        }

        /// <summary>
        /// Does the work of removing the pre-determined client from the dictionary
        /// </summary>
        /// <param name="tag">The key representing that client</param>
        /// <returns>True if the client has been removed</returns>
        private bool RemoveTagEdit(string tag)
        {
            lock (tagDictionary)
            {
                if (tagDictionary.ContainsKey(tag))
                {
                    TagAssignmentData data = tagDictionary[tag];
                    tagDictionary.Remove(tag);
                    // Notify everyone that we are removing a tag 
                    NotifyTagChange(OnRemoveTag, tag, data);

                    return true;
                }

                return false;
            }
        }   // end of RemoveTagEdit


        /// <summary>
        /// Helper method to tell listeners that a tag has been added or removed
        /// </summary>
        /// <param name="handler">The handler to call</param>
        /// <param name="tag">The tag that is being used as a key</param>
        /// <param name="data">All the data about the client</param>
        private void NotifyTagChange(EventHandler<TagAssignmentsEventArgs> handler, string tag, TagAssignmentData data)
        {
            EventHandler<TagAssignmentsEventArgs> callbacks = handler;
            if (callbacks != null)
            {
                // Listeners receive a new copy, so changing it does not alter the stored entry.
                callbacks(this, new TagAssignmentsEventArgs() { Tag = tag, Data = new TagAssignmentData(data.AppType, data.MachineIpAddr, data.NetworkGroupName, data.SlotIndex) });
            }
        }   // end of NotifyTagChange 

        /// <summary>
        /// Helper method to print map to debug / console
        /// </summary>
        public void PrintMap()
        {
            lock (tagDictionary)
            {
                foreach (var pair in tagDictionary)
                {
                    var data = pair.Value;
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}", pair.Key, data.MachineIpAddr, data.AppType, data.SlotIndex, data.NetworkGroupName);
                }
            }
        }   // end of PrintMap

    }   // end of class TagAssignments
}
