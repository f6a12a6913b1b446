/*
 * Base for reading saved client data from a directory tree at DataPath into OutputData. Subclasses
 * choose each client's directory name and the item object made for each file. ReadDataForClients
 * refuses metadata with no saved clients, then for each proxy client lists the files in its
 * directory and adds one item per file. A main audio server or front panel with no files stops the
 * read with an exception; any other client without files is only logged, and front panels also get
 * a status bar message.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;

namespace PRIRORA.ProjectLib
{
    internal abstract class ReadClientsDataWorkElement : WorkElement
    {
        private ProjectMetadata metadata;
        private String dataPath;
        private List<ProxyClient> proxyClients;
        private IEnumerable<String> savedClientTagNames;
		
        protected ProjectMetadata Metadata
        {
            get { return metadata; }
            private set { metadata = value; }
        }

        protected String DataPath
        {
            get { return dataPath; }
            private set { dataPath = value; }
        }

        protected List<ProxyClient> ProxyClients
        {
            get { return proxyClients; }
            private set { proxyClients = value; }
        }

        protected IEnumerable<String> SavedClientTagNames
        {
            get { return savedClientTagNames; }
            private set { savedClientTagNames = value; }
        }

        /// <summary>
        /// Called once per file, before any loading; dirName is the value from
        /// GetClientDataDirName.
        /// </summary>
        protected abstract BinaryProjectItemData CreateItemData(string clientTagName, string dirName, string itemName);
        /// <summary>
        /// Protected and static, so every subclass logs under the same source name.
        /// </summary>
        protected static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ReadClientsDataWorkElement", System.Diagnostics.SourceLevels.Information);

        protected ReadClientsDataWorkElement(WorkElement parent, string path, List<ProxyClient> clients, ProjectMetadata showMetadata) : base(parent, "Read all client data from file")
        {
            DataPath = path;
            ProxyClients = clients;
            Metadata = showMetadata;
            // Select is deferred, so this sequence reads Metadata.SavedClients each time it is
            // enumerated; a subclass that refills that list before ReadDataForClients is seen by
            // the Any check.
            SavedClientTagNames = Metadata.SavedClients.Select(client => client.TagName);
        }

        protected void ReadDataForClients()
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReadDataForClients called with saved metadata client tags: {0}", SavedClientTagNames.AsString(false, true));

            // The saved tag names only gate the read; they are not matched against ProxyClients,
            // and every proxy client is tried.
            if (SavedClientTagNames.Any())
            {
                foreach (var client in ProxyClients)
                {
                    // A missing-data exception for a main client stops the loop, leaving items
                    // already added for earlier clients in OutputData.
                    TryReadDataForClient(client);
                }
            }
            else
            {
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void TryReadDataForClient(ProxyClient client)
        {
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);

            var dirName = GetClientDataDirName(client.Details);
            // A missing directory yields an empty list instead of an exception, which sends the
            // client into the missing-data branch.
            var fileList = GetDataFileListForClient(dirName);

            if (fileList.Count > 0)
            {
                foreach (var file in fileList)
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", file, client.Details.TagName);

                    // For example, a file "Scene1.dat" gives the item name "Scene1".
                    var itemName = Path.GetFileNameWithoutExtension(file);

                    // Items that don't implement IPerformsFileSystemOperations are added without
                    // reading anything; the others are given DataPath to load from.
                    var data = CreateItemData(client.Details.TagName, dirName, itemName);

                    (data as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);

                    OutputData.Add(data);
                }
            }
            else
            {
                if (client.Details.ClientIsMainASOrFP())
                {
                    traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", client.Details.TagName, Metadata.Name);
                    UserErrorMessage = "No data found for " + client.Details.TagName + " during a showfile load command.";
                    throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
                }

                var msg = "No data found for " + client.Details.MachineName + ":" + client.Details.TagName + " during load command.";

                // Only front panels get a status bar message; all non-main clients are logged at
                // Information.
                if (client.Details.Type == ComponentType.FrontPanel)
                {
                    StatusBar.SendMessage(new StatusMsgEventArgs(msg, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
                }

                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, msg);
            }
        }

        private List<String> GetDataFileListForClient(String dirName)
        {
            var dir = Path.Combine(DataPath, dirName);

            return GetFileList(dir);
        }

        protected List<String> GetFileList(String dirPath)
        {
            // Lists only the top level of the directory, as full paths.
            return Directory.Exists(dirPath) ? Directory.EnumerateFiles(dirPath).ToList() : new List<String>();
        }

        protected abstract String GetClientDataDirName(ProxyClientDetails details);
    }
}
