/*
 * Abstract base for work elements that read each proxy client's saved item files from a show's
 * data directory. Subclasses supply FindAddin, which names a client's subdirectory under DataPath,
 * and SortNetwork, which creates the item object for one file. AttachNode walks ProxyClients,
 * lists the files in each client's subdirectory, and adds one item per file to OutputData after
 * calling CopyBookmark(DataPath) on it. A client with no files is an error only when
 * StubTokenRegistryTree.DetachBookmark returns true for its details. Otherwise it is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.SettingsViewer;

namespace Project
{
    abstract class EmulatorSiteRegistryTree : MenuItemQueueRegistryTree
    {
        protected List<DeviceEventArgsRegistryTree> ProxyClients { get; private set; }
        protected ProjectMetadata Metadata { get; private set; }
        protected string DataPath { get; private set; }
        protected IEnumerable<string> SavedClientTagNames { get; private set; }

        protected static readonly SeverityTraceSource SystemEventTrace = new SeverityTraceSource("ReadClientsDataWorkElement", System.Diagnostics.SourceLevels.Error, true, false);

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="urlList">Parent WorkQueue</param>
        /// <param name="cancelInitialized">Data path for the show</param>
        /// <param name="proxies">List of proxies to read data for.</param>
        protected EmulatorSiteRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, List<DeviceEventArgsRegistryTree> proxies, ProjectMetadata parentVersion)
            : base(urlList, "read all client data from FS")
        {
            DataPath = cancelInitialized;
            ProxyClients = proxies;
            Metadata = parentVersion;
            // Select is lazy, so SavedClientTagNames reflects later changes to
            // Metadata.SavedClients. PluginOptionsRegistryTree relies on this when it replaces
            // that list before calling AttachNode.
            SavedClientTagNames = Metadata.SavedClients.Select(client => client.TagName);
        }

        protected void AttachNode()
        {
            SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ReadDataForClients called with saved metadata client tags: {0}", Utils.ProcessEventArgsStubLoader.DetachBookmark(SavedClientTagNames, false, true, " "));

            // If the metadata lists no saved clients, the whole read fails before any client
            // directory is touched.
            if (SavedClientTagNames.Any())
            {
                foreach (var proxy in ProxyClients)
                {
                    EnableDevice(proxy);
                }
            }
            else
            {
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void EnableDevice(DeviceEventArgsRegistryTree proxyClient)
        {
            SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "TryReadDataForClient called for {0}", proxyClient.Details.TagName);

            // The subdirectory name depends entirely on the subclass's FindAddin, so the same
            // proxy can map to different folders in different data versions.
            var dataDirItem = FindAddin(proxyClient.Details);
            var filesToLoad = AllocatePath(dataDirItem);
            if (filesToLoad.Any())
            {
                foreach (var fullFileName in filesToLoad)
                {
                    SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", fullFileName, proxyClient.Details.TagName);

                    // The item name is the file name without its extension; for example,
                    // "DataPath/Audio0/Mix.bin" gives "Mix".
                    var itemName = Path.GetFileNameWithoutExtension(fullFileName);
                    var itemData = SortNetwork(proxyClient.Details.TagName, dataDirItem, itemName);
                    (itemData as TeltanexCollectionRegistryTree).CopyBookmark(DataPath);
                    OutputData.Add(itemData);
                }
            }
            else
            {
                // When DetachBookmark is true, missing data throws and stops the loop in
                // AttachNode, so the remaining clients are not read.
                if (StubTokenRegistryTree.DetachBookmark(proxyClient.Details))
                {
                    SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", proxyClient.Details.TagName, Metadata.Name);

                    UserErrorMessage = string.Format("No data found for {0} during a showfile load command.", proxyClient.Details.TagName);
                    throw new InvalidOperationException("Missing data for local client " + proxyClient.Details.TagName);
                }
                else
                {
                    string message = string.Format("No data found for {0}:{1} during load command.", proxyClient.Details.MachineName, proxyClient.Details.TagName);

                    // Only front panel proxies also send the message to the status bar; every
                    // client in this branch is logged at Information level.
                    if(proxyClient.Details.Type == ComponentType.FRONT_PANEL_DEVICE_PROXY)
                    {
                        var amsg = new StatusMsgEventArgs(message, 15);
                        StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(amsg);
                    }

                    PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
                }
            }
        }

        private List<string> AllocatePath(string dataDirItem)
        {
            var path = Path.Combine(DataPath, dataDirItem);
            return OpenBuilder(path);
        }

        protected List<string> OpenBuilder(string path)
        {
            // A missing directory yields an empty list instead of an exception, which sends the
            // caller into its no-data branch. EnumerateFiles returns full paths from the top level
            // only.
            return Directory.Exists(path) ? Directory.EnumerateFiles(path).ToList() : new List<string>();
        }

        protected abstract string FindAddin(ProxyClientDetails clientDetails);
        protected abstract BinaryProjectItemData SortNetwork(string tagName, string clientPathName, string parentVersion);
    }
}
