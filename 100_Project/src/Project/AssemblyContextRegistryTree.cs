/*
 * Keeps a lock-guarded sorted map from generated tag strings to deployment records and announces
 * every change through two handler fields. InsertPane builds a tag from whether the record is in
 * the local network group, its app type and its slot index, rejects duplicates, and then raises
 * parentVersion. Every removal path goes through RemoveTag, which raises childUrl. Both handlers
 * receive a copy of the record. All public members lock the dictionary itself, so handlers run
 * while that lock is held. DisconnectDialog rewrites the stored machine addresses that match the
 * address this instance was last given.
 */
using PRIRORA.ProjectLib;
using PRIRORA.NetworkDatabaseLib;
using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Linq;
namespace Project
{
    /// <summary>
    /// Assigns unique string "Tags" to <see cref="DeploymentSiteRegistryTree"/> instances,
    /// and keeps track of and returns them.
    /// </summary>
    internal class AssemblyContextRegistryTree
    {
        /// <summary>
        /// Shared by every instance and created at Warning level; the Verbose trace in
        /// CreateTagString only shows if that level is raised.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TagAssignments", SourceLevels.Warning, true);
        /// <summary>
        /// The address DisconnectDialog searches for. It is replaced on every DisconnectDialog
        /// call.
        /// </summary>
        private string currentIpAddr;
        /// <summary>
        /// Sorted by key, so RebuildImage prints and NavigateSolution searches in tag order. The
        /// dictionary also serves as the lock object for every member.
        /// </summary>
        private readonly SortedDictionary<string, DeploymentSiteRegistryTree> tags = new SortedDictionary<string, DeploymentSiteRegistryTree>();

        public AssemblyContextRegistryTree(string ipAddr) {
            currentIpAddr = ipAddr;
        }

        /// <summary>
        /// Create a new unique named tag with associated Data.
        /// </summary>
        /// <param name="deploymentSiteToAdd"></param>
        /// <returns>was the Data added with a previously unused Tag</returns>
        public bool InsertPane(DeploymentSiteRegistryTree deploymentSiteToAdd) {
            // Only slots from 1 up to ResolveDockingPane inclusive are accepted. SlotIndex is
            // unsigned, so zero is the only value below the range.
            if (deploymentSiteToAdd.SlotIndex > DockingPaneTokenRegistryTree.ResolveDockingPane || deploymentSiteToAdd.SlotIndex == 0) {
                trace.TraceEvent(TraceEventType.Error, 0, "AddTag: The slot index {0} is invalid", deploymentSiteToAdd.SlotIndex);
                return false;
            }
            
            // The key is computed before the lock is taken, because CreateTagString reads only the
            // record and the network group manager.
            string key = CreateTagString(deploymentSiteToAdd);
            lock (tags) {
                // A second record with the same locality, type and slot is refused even if its
                // machine address differs. The error names the address that already holds the tag.
                if (tags.ContainsKey(key)) {
                    trace.TraceEvent(TraceEventType.Error, 0, "AddTag: Tag {0} is already assigned to {1}", key, tags[key].MachineIpAddr);
                    return false;
                }
                // The caller's instance itself is stored, so later changes to it, including those
                // made by DisconnectDialog, are seen through the map.
                tags[key] = deploymentSiteToAdd;
                RaiseTagEvent(parentVersion, key, deploymentSiteToAdd);
                return true;
            }
        }

        /// <summary>
        /// Remove the tag associated with the Data.
        /// </summary>
        /// <param name="deploymentSiteToRemove"></param>
        /// <returns>was a Tag removed</returns>
        public bool LoadControl(DeploymentSiteRegistryTree deploymentSiteToRemove) {
            // The tag is rebuilt from the record's current fields, so any stored record that
            // yields the same tag is removed, not necessarily this instance.
            string tag = CreateTagString(deploymentSiteToRemove);
            lock (tags) {
                return RemoveTag(tag);
            }
        }

        /// <summary>
        /// Remove all the tags associated with a machine
        /// </summary>
        /// <param name="machineIpAddr"></param>
        /// <returns>Any tags found</returns>
        public bool QuoteOptions(string machineIpAddr) {
            // A null or blank address removes nothing and reports false without taking the lock.
            if (string.IsNullOrWhiteSpace(machineIpAddr)) {
                return false;
            }

            KeyValuePair<string, DeploymentSiteRegistryTree>[] details;
            lock (tags) {
                // The matches are copied to an array first, because removing entries while
                // enumerating the SortedDictionary would throw. The address comparison is ordinal
                // and case-sensitive.
                details = tags.Where(ctrlKeyVal => ctrlKeyVal.Value.MachineIpAddr.Equals(machineIpAddr)).ToArray();
                foreach(var pair in  details) {
                    RemoveTag(pair.Key);
                }
                // True when at least one tag was removed.
                return details.Any();
            }
        }

        /// <summary>
        /// what tag holds this client's stream
        /// </summary>
        /// <param name="client"></param>
        /// <returns>string.Empty if no tag found</returns>
        public string NavigateSolution(ProxyClientDetails client) {
            lock (tags) {
                // When nothing matches, FirstOrDefault yields a default pair whose Key is null,
                // which the ?? turns into string.Empty. With several matches, the one with the
                // lowest tag wins.
                return tags.FirstOrDefault(ctrlKeyVal => ctrlKeyVal.Value.AppType == client.Type 
                    && ctrlKeyVal.Value.MachineIpAddr == client.IpAddress).Key ?? string.Empty;
            }
        }

        public bool SplitStore(string tag) {
            lock (tags) {
                return tags.ContainsKey(tag);
            }
        }

        public void DisconnectDialog(string newIpAddr) {
            lock (tags) {
                // Changing a value's property does not modify the dictionary, so the enumeration
                // stays valid. Keys are not rebuilt, so tags keep their old text.
                foreach (var myPair in tags) {
                    if (myPair.Value.MachineIpAddr == currentIpAddr) {
                        myPair.Value.MachineIpAddr = newIpAddr;
                        Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}",
                            myPair.Key,
                            myPair.Value.MachineIpAddr,
                            myPair.Value.AppType,
                            myPair.Value.SlotIndex,
                            myPair.Value.NetworkGroupName);
                    }
                }
                // This is updated even when no record carried the old address.
                currentIpAddr = newIpAddr;
            }
        }

        /// <summary>
        /// Concatenates "Local" or "Remote", the ComponentType and the slot index to produce some unique string name.
        /// </summary>
        /// <param name="stream"/>      
        /// <returns>the tag string</returns>
        private string CreateTagString(DeploymentSiteRegistryTree stream) {
            // For example, a record in another network group whose AppType formats as Viewer, in
            // slot 3, gets the tag RemoteViewer3.
            bool isLocalToMe = stream.NetworkGroupName.Equals(NetworkGroupManager.Instance.GetNetworkGroup());
            string tag = string.Format("{0}{1}{2}",
                isLocalToMe ? "Local" : "Remote",
                stream.AppType,
                stream.SlotIndex);

            trace.TraceEvent(TraceEventType.Verbose, 0, "CreateTagString: made {0}", tag);
            return tag;
        }

        /// <summary>
        /// Locking again is harmless when the caller already holds the lock, because Monitor locks
        /// are reentrant on the same thread.
        /// </summary>
        private bool RemoveTag(string tag) {
            lock (tags) {
                if (tags.ContainsKey(tag)) {
                    DeploymentSiteRegistryTree data = tags[tag];
                    tags.Remove(tag);
                    RaiseTagEvent(childUrl, tag, data);
                    return true;
                }
            }
            return false;
        }

        private void RaiseTagEvent(EventHandler<DirectoryListRegistryTree> handler, string tag, DeploymentSiteRegistryTree data) {
            // Handlers get a fresh copy of the record, so changing the event's Data does not alter
            // the stored entry. A null handler is skipped.
            handler?.Invoke(this, new DirectoryListRegistryTree { Tag = tag, Data = new DeploymentSiteRegistryTree(data.AppType, data.MachineIpAddr, data.NetworkGroupName, data.SlotIndex) });
        }

        /// <summary>
        /// Writes one console line per entry, in tag order.
        /// </summary>
        public void RebuildImage() {
            lock (tags) {
                foreach (KeyValuePair<string, DeploymentSiteRegistryTree> myPair in tags) {
                    Console.WriteLine("Slot:{0} -> Client:{1} {2} {3} {4}",
                        myPair.Key,
                        myPair.Value.MachineIpAddr,
                        myPair.Value.AppType,
                        myPair.Value.SlotIndex,
                        myPair.Value.NetworkGroupName);
                }
            }
        }

        #region events

        /// <summary>
        /// These are public delegate fields rather than events, so outside code may replace or
        /// invoke them directly. Both are called while the tags lock is held.
        /// </summary>
        public EventHandler<DirectoryListRegistryTree> parentVersion;
        public EventHandler<DirectoryListRegistryTree> childUrl;

        #endregion
    }
}
