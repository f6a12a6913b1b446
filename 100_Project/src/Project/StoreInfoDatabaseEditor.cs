/*
 * Reads each client's saved data from a project directory into OutputData. The constructor stores
 * the path, clients and metadata, and derives the saved client tag names. RebuildPane throws if
 * the metadata lists no saved clients; otherwise it handles every live proxy client. For each
 * client, IncreaseAssembly names a directory under DataPath, and every file there becomes a
 * BinaryProjectItemData through ExitDomain. Missing data is fatal for a main AS or FP client; for
 * other clients it is only traced or reported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using PRIRORA.ProjectLib;

using PRIRORA.Severity;

using PRIRORA.StatusBarLib;

using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// This abstract class reads the saved data of each client from a project directory.
    /// </summary>
    abstract class StoreInfoDatabaseEditor : WorkElement
    {
        /*
         * Traceability
         */
        protected static readonly SeverityTraceSource severityTraceSource =
            new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information);


        /*
         * Accessible members
         */
        protected ProjectMetadata Metadata
        {
            get
            {
                return metadata;
            }
            private set
            {
                metadata = value;
            }
        }

        protected string DataPath
        {
            get
            {
                return dataPath;
            }
            private set
            {
                dataPath = value;
            }
        }

        protected List<ProxyClient> ProxyClients
        {
            get
            {
                return proxyClients;
            }
            private set
            {
                proxyClients = value;
            }
        }

        protected IEnumerable<string> SavedClientTagNames
        {
            get
            {
                return savedClientTagNames;
            }
            private set
            {
                savedClientTagNames = value;
            }
        }

        /*
         * Constructors
         */
        protected StoreInfoDatabaseEditor(WorkElement parent, string path, List<ProxyClient> clients, ProjectMetadata md)
            : base(parent, "Read all client data from file")
        {
            DataPath = path;
            ProxyClients = clients;
            Metadata = md;

            // Select is deferred, so the tag names are recomputed from Metadata.SavedClients each
            // time they are enumerated.
            SavedClientTagNames = Metadata.SavedClients.Select(p => p.TagName);
        }

        /*
         * Helpers
         */
        protected void RebuildPane()
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "ReadDataForClients called with saved metadata client tags: {0}",
                SavedClientTagNames.AsString(false, true, " "));

            // The loop goes over the live ProxyClients, not the saved tags, so a client absent
            // from the saved list is still tried.
            if (SavedClientTagNames.Any())
            {
                foreach (ProxyClient proxyClient in ProxyClients)
                {
                    TryReadDataForClient(proxyClient);
                }
            }
            else
            {
                // Set before throwing so the caller can show a readable message alongside the
                // exception.
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void TryReadDataForClient(ProxyClient pClient)
        {
            severityTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "TryReadDataForClient called for {0}",
                pClient.Details.TagName);

            // The subclass decides which subdirectory of DataPath holds this client's files.
            string clientDataDirName = IncreaseAssembly(pClient.Details);

            List<string> fileList = GetDataFileListForClient(clientDataDirName);

            // An empty list covers both a missing directory and one with no files.
            if (fileList.Count > 0)
            {
                foreach (string fPath in fileList)
                {
                    severityTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        @"ReadAllDataForClient reading file ""{0}"" for {1}",
                        fPath, pClient.Details.TagName);

                    // Only the name without extension reaches ExitDomain; for example "Item1.bin"
                    // gives "Item1".
                    string fBaseName = System.IO.Path.GetFileNameWithoutExtension(fPath);

                    // After this, data that supports file system operations loads its content from
                    // DataPath; other data is added as returned.
                    BinaryProjectItemData bpid = ExitDomain(pClient.Details.TagName, clientDataDirName, fBaseName);

                    (bpid as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);

                    OutputData.Add(bpid);
                }

            }
            else if (ProxyClientDetailsEx.ClientIsMainASOrFP(pClient.Details))
            {
                // Missing data for a main AS or FP client aborts the whole read.
                severityTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "GetDataFileListForClient did not find any loadable data for client {0} in show {1}",
                    pClient.Details.TagName,
                    Metadata.Name);

                UserErrorMessage = "No data found for " + pClient.Details.TagName + " during a showfile load command.";

                throw new InvalidOperationException("Missing data for local client " + pClient.Details.TagName);
            }
            else
            {
                // For other clients a missing directory is not fatal: the message is traced, and
                // is also shown on the status bar for Main-type clients.
                string noDataMsg = "No data found for " + pClient.Details.MachineName + ":" + pClient.Details.TagName + " during load command.";

                if (pClient.Details.Type == ComponentType.Main)
                {
                    StatusBar.SendMessage(
                        new StatusMsgEventArgs(noDataMsg, MsgAssignerArgs.StatusMessageDuration.Record));
                }

                severityTraceSource.TraceEvent(TraceEventType.Information, 0, noDataMsg);
            }
        }

        private List<string> GetDataFileListForClient(string dir)
        {
            // Example: DataPath "C:\Shows\A" with dir "Client1" lists files in
            // "C:\Shows\A\Client1".
            string currentPath = System.IO.Path.Combine(DataPath, dir);
            return ViewPartition(currentPath);
        }

        protected List<string> ViewPartition(string filePath)
        {
            // EnumerateFiles here lists only the top level; files in subdirectories are not
            // returned.
            if (Directory.Exists(filePath))
            {
                return Directory.EnumerateFiles(filePath).ToList();
            }

            return new List<string>();
        }

        /*
         * Virtual methods
         */
        protected abstract BinaryProjectItemData ExitDomain(string clientID, string caption, string fileName);
        /// <summary>
        /// Returns the subdirectory name under DataPath that holds this client's saved files.
        /// </summary>
        protected abstract string IncreaseAssembly(ProxyClientDetails clientDetails);

        private ProjectMetadata metadata;

        private string dataPath;

        private List<ProxyClient> proxyClients;

        private IEnumerable<string> savedClientTagNames;
    }
}
