/*
 * Abstract base for reading saved client data out of a project data directory. Subclasses map a
 * client's details to a subdirectory name (CleanNode) and a file to a data item (ShowTreeNode).
 * DeleteNode first requires the metadata to list at least one saved client, then, for each proxy
 * client, lists the files in DataPath combined with that subdirectory and adds one item per file
 * to OutputData. A client with no files throws only when ClientIsMainASOrFP is true for it; any
 * other client is just logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal abstract class PaneFactoryOutlineAttribute : WorkElement
    {
        protected static readonly SeverityTraceSource lastLog =
            new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information );

        private PRIRORA.ProjectLib.ProjectMetadata metadata;
        private string dataPath;
        private List<ProxyClient> proxyClients;
        private IEnumerable<string> savedClientTagNames;

        protected PaneFactoryOutlineAttribute(WorkElement parent, string path, List<ProxyClient> clients,
            PRIRORA.ProjectLib.ProjectMetadata projectMetadata) : base(parent, "Read all client data from file")
        {
            DataPath = path;
            ProxyClients = clients;
            Metadata = projectMetadata;
            // This is a deferred LINQ query over Metadata.SavedClients, so it reflects that list's
            // contents each time it is enumerated, not at construction.
            SavedClientTagNames = Metadata.SavedClients.Select(c => c.TagName);
        }

        protected PRIRORA.ProjectLib.ProjectMetadata Metadata
        {
            get => metadata;
            private set => metadata = value;
        }

        protected string DataPath
        {
            get => dataPath;
            private set => dataPath = value;
        }

        protected List<ProxyClient> ProxyClients
        {
            get => proxyClients;
            private set => proxyClients = value;
        }

        protected IEnumerable<string> SavedClientTagNames
        {
            get => savedClientTagNames;
            private set => savedClientTagNames = value;
        }

        protected void DeleteNode()
        {
            lastLog.TraceEvent(TraceEventType.Verbose, 0, "ReadDataForClients called with saved metadata client tags: {0}",
                SavedClientTagNames.AsString());

            // Only the presence of saved tag names is checked; the proxy clients read below are
            // not filtered against them.
            if (SavedClientTagNames.Any())
            {
                foreach (ProxyClient client in ProxyClients)
                {
                    TryReadDataForClient(client);
                }
            }
            else
            {
                UserErrorMessage = "This showfile has no valid client data.";
                // UserErrorMessage is set first, then the throw ends the read before any client is
                // processed.
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void TryReadDataForClient(ProxyClient client)
        {
            lastLog.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);
            var path = CleanNode(client.Details);

            var files = GetDataFileListForClient(path);

            if (files.Count > 0)
            {
                foreach (var s in files)
                {
                    lastLog.TraceEvent(TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", s, client.Details.TagName);
                    // The item name is the file name without its extension: a file "Main.dat"
                    // gives item "Main".
                    var itemName = Path.GetFileNameWithoutExtension(s);
                    BinaryProjectItemData data = ShowTreeNode(client.Details.TagName, path, itemName);
                    (data as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);
                    OutputData.Add(data);
                }
            }
            else
            {
                // An empty or absent directory throws for this kind of client, so no data is read
                // for any clients after it in the list.
                if (client.Details.ClientIsMainASOrFP())
                {
                    lastLog.TraceEvent(TraceEventType.Error, 0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}",
                        client.Details.TagName, Metadata.Name);
                    UserErrorMessage = "No data found for " + client.Details.TagName + " during a showfile load command.";
                    throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
                }

                var msg = "No data found for " + client.Details.MachineName + ":" + client.Details.TagName +
                          " during load command.";
                // Only renderer clients get a two-second status bar message, while every client
                // reaching this branch is logged at information level.
                if (client.Details.Type == ComponentType.Renderer)
                {
                    StatusBar.SendMessage(new StatusMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.StatusMessagTwoSeconds));
                }

                lastLog.TraceEvent(TraceEventType.Information, 0, msg);
            }
        }

        protected abstract BinaryProjectItemData ShowTreeNode(string clientTagName, string clientDir, string itemName);
        protected abstract string CleanNode(ProxyClientDetails details);

        private List<string> GetDataFileListForClient(string clientDir)
        {
            var path = Path.Combine(DataPath, clientDir);
            return CleanFile(path);
        }

        protected List<string> CleanFile(string dir)
        {
            // A missing directory gives an empty list instead of an exception, which sends the
            // client to the no-data branch; only top-level files are listed.
            return Directory.Exists(dir) ? Directory.EnumerateFiles(dir).ToList() : new List<string>();
        }
    }
}
