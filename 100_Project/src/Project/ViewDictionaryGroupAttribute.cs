/*
 * Abstract base that reads each proxy client's saved data files from a project data path.
 * UnregisterProcess refuses to read when the metadata lists no saved clients; otherwise it reads
 * every client in ProxyClients. For each client, a derived class's ToggleAction names the
 * subdirectory and LoadDeployment turns each file into an item, which is added to OutputData. A
 * client with no files is an error only for a main AS or FP client; others are just reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal abstract class ViewDictionaryGroupAttribute : WorkElement
    {
        private ProjectMetadata metadata;
        private string dataPath;
        private List<ProxyClient> proxyClients;
        private IEnumerable<string> savedClientTagNames;
        protected abstract BinaryProjectItemData LoadDeployment( string clientTagName, string clientDir, string itemName);
        protected abstract string ToggleAction(ProxyClientDetails details);
        protected ViewDictionaryGroupAttribute(WorkElement parent, string path, 
            List<ProxyClient> clients, ProjectMetadata projectMetadata)
            : base(parent, "Read all client data from file", null)
        {

            DataPath = path;
            ProxyClients = clients;
            Metadata = projectMetadata;
            // Select is deferred, so the tag names are read from Metadata.SavedClients each time
            // they are enumerated; a null metadata argument throws here.
            SavedClientTagNames = Metadata.SavedClients.Select(details => details.TagName);
        }

        protected static readonly SeverityTraceSource generatorList = new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information);
        protected ProjectMetadata Metadata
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
        protected void UnregisterProcess()
        {
            generatorList.TraceEvent( TraceEventType.Verbose,0, "ReadDataForClients called with saved metadata client tags: {0}",SavedClientTagNames.AsString(false,true," "));
            // The saved tag names only gate the read; clients are taken from ProxyClients whether
            // or not their tag is in the metadata.
            if (SavedClientTagNames.Any())
            {      
                foreach (ProxyClient client in ProxyClients)
                {
                    ReadDataForClient(client);
                }
            }
            else
            {
                // The user-facing message is set before the exception, so it is in place when the
                // exception leaves the step.
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void ReadDataForClient(ProxyClient client)
        {
            generatorList.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);
            string clientDir = ToggleAction(client.Details);
            List<string> files = GetDataFileListForClient(clientDir);
            if (files.Any())
            {
                foreach (string file in files)
                {
                    generatorList.TraceEvent( TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", file, client.Details.TagName);
                    // Each file is one item named by its file name without extension; for example,
                    // a file Mix.dat gives item Mix. Files are enumerated from the top level of
                    // the directory only.
                    string itemName = Path.GetFileNameWithoutExtension(file);
                    BinaryProjectItemData itemData = LoadDeployment( client.Details.TagName, clientDir, itemName);
                    (itemData as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);
                    OutputData.Add(itemData);
                }
            }
            else
            {
                // A missing directory and an empty one both land here, since FormatConnection
                // returns an empty list for a directory that does not exist.
                if (client.Details.ClientIsMainASOrFP())
                {
                    generatorList.TraceEvent( TraceEventType.Error,0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}",
                        client.Details.TagName, Metadata.Name);
                    UserErrorMessage = string.Format("No data found for {0} during a showfile load command.", client.Details.TagName);
                    throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
                }

                string message = string.Format("No data found for {0}:{1} during load command.", client.Details.MachineName, client.Details.TagName);
                // Audio server clients also get a medium-length status bar message; all non-main
                // clients get the information trace.
                if (client.Details.Type == ComponentType.AudioServer)
                {
                    StatusBar.SendMessage(new StatusMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Medium));
                }
                generatorList.TraceEvent(TraceEventType.Information, 0, message);
            }

        }
        private List<string> GetDataFileListForClient(string clientDir)
        {
            string fullPath = Path.Combine(DataPath, clientDir);
            return FormatConnection(fullPath);
        }

        protected List<string> FormatConnection(string directory)
        {
            if (Directory.Exists(directory))
            {
                return Directory.EnumerateFiles(directory).ToList();
            }
            return new List<string>();
        }
    }
}
