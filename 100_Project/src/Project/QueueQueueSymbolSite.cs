using JetBrains.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Project
{
    /// <summary>
    /// Base class for read data for client work elements
    /// </summary>
    internal abstract class QueueQueueSymbolSite : WorkElement
    {
        /// <summary>
        /// Metadata must not be null, because its saved clients are read at once.
        /// </summary>
        protected QueueQueueSymbolSite([NotNull] WorkElement parent,
            string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
            : base(parent, "Read all client data from file")
        {
            DataPath = dataPath;
            ProxyClients = proxyClients;
            Metadata = metadata;
            // This is a deferred LINQ query over Metadata.SavedClients, so it is evaluated again
            // on each use.
            SavedClientTagNames = Metadata.SavedClients.Select(c => c.TagName);
        }


        protected static readonly SeverityTraceSource parentLock =
            new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information);

		/// <summary>
		/// The project metadata object that contains all the information about all the
		/// project items contained in the project file.
		/// </summary>
		protected ProjectMetadata Metadata
        {
            get => metadata;
            private set => metadata = value;
        }

        /// <summary>
        /// Path to the directory containing the loadable data folders
        /// </summary>
        protected string DataPath
        {
            get => dataPath;
            private set => dataPath = value;
        }

        /// <summary>
        /// List of ProxyClients for which data will be read
        /// </summary>
        protected List<ProxyClient> ProxyClients
        {
            get => proxyClients;
            private set => proxyClients = value;
        }

        /// <summary>
        /// Saved metadata client tags
        /// </summary>
        protected IEnumerable<string> SavedClientTagNames
        {
            get => savedClientTagNames;
            private set => savedClientTagNames = value;
        }


        /// <summary>
        /// Read all data for all clients
        /// </summary>
        protected void InsertBookmark()
        {
            parentLock.TraceEvent(TraceEventType.Verbose, 0, "ReadDataForClients called with saved metadata client tags: {0}",
                SavedClientTagNames.AsString());
            // Metadata with no saved clients counts as an invalid show, even when ProxyClients is
            // empty.
            if (SavedClientTagNames.Any())
            {
                foreach (var proxyClient in ProxyClients)
                {
					TryReadDataForClient(proxyClient);
				}
            }
            else {
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void TryReadDataForClient(ProxyClient client)
        {
            parentLock.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);
            var dirPath = AllocateEditor(client.Details);
            var filesStrList = GetDataFileListForClient(dirPath);
            // Every file in the client's folder becomes one item, named after the file without its
            // extension.
            if (filesStrList.Count > 0)
            {
                // load each item into the list
                foreach (var fileStr in filesStrList)
                {
                    parentLock.TraceEvent(TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", fileStr, client.Details.TagName);
                    var itemName = Path.GetFileNameWithoutExtension(fileStr);
                    var itemData = TogglePartition(client.Details.TagName, dirPath, itemName);
                    (itemData as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);
                    OutputData.Add(itemData);
                }
            }
            else
            {
                // Missing data is an error only for the main AS or FP client; for other clients it
                // is logged, and for lasers a status bar message is also shown.
                if (ProxyClientDetailsEx.ClientIsMainASOrFP(client.Details))
                {
                    parentLock.TraceEvent(TraceEventType.Error, 0,
                        "GetDataFileListForClient did not find any loadable data for client {0} in show {1}",
                        client.Details.TagName, Metadata.Name);
                    UserErrorMessage =
                        $"No data found for {client.Details.TagName} during a showfile load command.";
                    throw new InvalidOperationException("Missing data for local client " +
                                                        client.Details.TagName);
                }

                var message = "No data found for " + client.Details.MachineName + ":" +
                    client.Details.TagName + " during load command.";
                if (client.Details.Type == ComponentType.Laser)
                {
                    StatusBar.SendMessage(new StatusMsgEventArgs(message,
                        MsgAssignerArgs.StatusMessageDuration.TwoCycles));
                }

                parentLock.TraceEvent(TraceEventType.Information, 0, message);
            }
        }

        private List<string> GetDataFileListForClient(string clientDir)
        {
            // combine the paths
            var combined = Path.Combine(DataPath, clientDir);
            return AllocateNode(combined);
        }

        /// <summary>
        /// Returns an empty list instead of throwing when the folder does not exist.
        /// </summary>
        protected List<string> AllocateNode(string dirPath)
        {
            return Directory.Exists(dirPath) ? Directory.EnumerateFiles(dirPath).ToList() : new List<string>();
        }

        /// <summary>
        /// Read all the data for the client given and create a binary item data
        /// </summary>
        /// <param name="clientTagName">read data for this client</param>
        /// <param name="dirPath">directory of the client's data</param>
        /// <param name="itemName">name of the item to read</param>
        /// <returns>high level item data</returns>
        protected abstract BinaryProjectItemData TogglePartition(string clientTagName, string dirPath, string itemName);

        protected abstract string AllocateEditor(ProxyClientDetails details);

        private ProjectMetadata metadata;
        private string dataPath;
        private List<ProxyClient> proxyClients;
        private IEnumerable<string> savedClientTagNames;
    }
}
