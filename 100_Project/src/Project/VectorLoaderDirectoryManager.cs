/*
 * Abstract base that reads saved client data files from DataPath. Subclasses supply each client's
 * subdirectory name and build the item data for each file. RegisterAspect requires the metadata to
 * list at least one saved client, then reads every proxy client. For each client it lists the
 * files in DataPath combined with the subdirectory and turns each file into item data. Item data
 * that supports file-system loading loads itself from DataPath, and each item goes to OutputData.
 * A client with no files makes the load fail only for main clients; for others it is traced and,
 * for detection systems, shown on the status bar.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVikLib;
using PRIRORA.StatusBarLib;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib.MsgBoxes;

namespace Project
{

    // WorkElement that loads all data files from a project path containing saved file information
    internal abstract class VectorLoaderDirectoryManager : WorkElement
    {
        protected abstract BinaryProjectItemData DisconnectTreeNode(string clientTagName, string clientPath, string itemName);
        protected abstract string DisconnectActivity(ProxyClientDetails details);

        protected VectorLoaderDirectoryManager(WorkElement parent, string dataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
            : base(parent, "Read all client data from file")
        {
            DataPath = dataPath;
            ProxyClients = proxyClients;
            Metadata = metadata;
            // This is a deferred query over Metadata.SavedClients, evaluated again each time it is
            // enumerated rather than once here.
            SavedClientTagNames =
                from p in Metadata.SavedClients
                select p.TagName;

        }



        protected static readonly SeverityTraceSource firstAddress = new SeverityTraceSource(
            "ReadClientsDataWorkElement", System.Diagnostics.SourceLevels.Information);

        protected ProjectMetadata Metadata { get; private set; }
        protected string DataPath { get; private set; }
        protected List<ProxyClient> ProxyClients { get; private set; }
        protected IEnumerable<string> SavedClientTagNames { get; private set; }

        protected void RegisterAspect()
        {
            firstAddress.TraceEvent(TraceEventType.Verbose, 0, "ReadDataForClients called with saved metadata client tags: {0}",
                SavedClientTagNames.AsString());

            // Only checks that any saved client exists; data is then read for every proxy client,
            // whether or not its tag is among the saved ones.
            if (SavedClientTagNames.Any())
            {
                foreach (var p in ProxyClients)
                {
                    ReadDataForClient(p);
                }
            }
            else
            {
                // The user-facing message is set before throwing, so it is already in place when
                // the exception leaves this element.
                UserErrorMessage = "This showfile has no valid client data.";

                throw new InvalidOperationException(
                    "There is no valid saved client data in metadata");
            }
        }

        private void ReadDataForClient(ProxyClient client)
        {
            firstAddress.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);

            // The returned subdirectory is relative and is combined with DataPath in
            // GetDataFileListForClient.
            var clientPath = DisconnectActivity(client.Details);

            var fileNames = GetDataFileListForClient(clientPath);

            if (fileNames.Count > 0)
            {
                foreach (var dataFile in fileNames)
                {
                    firstAddress.TraceEvent(TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", dataFile,
                        client.Details.TagName);
                    // Only the last extension is removed: "Mixer.xml" gives "Mixer", "a.b.xml"
                    // gives "a.b".
                    var itemName = System.IO.Path.GetFileNameWithoutExtension(dataFile);

                    var itemData = DisconnectTreeNode(client.Details.TagName, clientPath, itemName);

                    // File-system loading receives the root DataPath, not the client's
                    // subdirectory.
                    if (itemData is IPerformsFileSystemOperations)
                    {
                        ((IPerformsFileSystemOperations) itemData).LoadFromFileSystem(DataPath);
                    }

                    OutputData.Add(itemData);
                }
            }
            else
            {
                // A missing or empty client directory aborts the whole read only for clients that
                // ClientIsMainASOrFP reports true; any other client is skipped and reading
                // continues.
                if (client.Details.ClientIsMainASOrFP())
                {
                    firstAddress.TraceEvent(TraceEventType.Error, 0,
                        "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", client.Details.TagName,
                        Metadata.Name);
                    UserErrorMessage = "No data found for " + client.Details.TagName + " during a showfile load command.";

                    throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
                }
                else
                {
                    var message = "No data found for " + client.Details.MachineName + ":" + client.Details.TagName +
                                  " during load command.";
                    // Only detection-system clients get a status bar message; other non-main
                    // clients are traced only.
                    if (client.Details.Type == ComponentType.DetectionSystem)
                    {
                        StatusBar.SendMessage(new StatusMsgEventArgs(message,
                            MsgAssignerArgs.StatusMessageDuration.LongMessage));
                    }

                    firstAddress.TraceEvent(TraceEventType.Information, 0, message);
                }
            }
        }

        private List<string> GetDataFileListForClient(string clientDir)
        {
            var clientPath = System.IO.Path.Combine(DataPath, clientDir);

            var fileNames = CloseServer(clientPath);
            return fileNames;
        }

        /// <summary>
        /// Returns full paths of the files directly in dir, without subdirectories, and an empty
        /// list when dir does not exist, so a missing directory and an empty one are handled alike.
        /// </summary>
        protected List<string> CloseServer(string dir)
        {
            if (Directory.Exists(dir))
            {
                return Directory.EnumerateFiles(dir).ToList();
            }
            else

                return new List<string>();
        }
    }
}
