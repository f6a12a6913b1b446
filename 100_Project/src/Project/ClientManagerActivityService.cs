using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    #region Load client metadata workelements

    /// <summary>
    /// Intermediate abstract parent class for WorkElements that read client data from disk.
    /// </summary>
    abstract class ClientManagerActivityService : WorkElement
    {
        /// <summary>
        /// Parent datamember for client reads.
        /// </summary>
        private ProjectMetadata m_metadata;

        /// <summary>
        /// Root path for client data reads.
        /// </summary>
        private string m_saveDataPath;

        /// <summary>
        /// Collection of clients for which metadata will be read.
        /// </summary>
        private List<ProxyClient> m_proxyClients;

        protected static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information);

        /// <summary>
        /// Big monolithic Parent data that holds all other Data to accomplish the data read.
        /// </summary>
        protected ProjectMetadata Metadata
        {
            get { return m_metadata; }
            private set { m_metadata = value; }
        }

        /// <summary>
        /// Root path for client data reads.
        /// </summary>
        protected string DataPath
        {
            get { return m_saveDataPath; }
            private set { m_saveDataPath = value;}
        }

        /// <summary>
        ///  Collection of clients for which metadata will be read.
        /// </summary>
        protected List<ProxyClient> ProxyClients
        {
            get { return m_proxyClients; }
            private set { m_proxyClients = value;}
        }

        protected IEnumerable<string> SavedClientTagNames { get; private set; }

        /// <summary>
        /// Initializes the data for the client data to reads.
        /// </summary>
        protected ClientManagerActivityService(WorkElement previous, string saveDataPath, List<ProxyClient> proxyClients, ProjectMetadata metadata)
			: base(previous, "Read all client data from file")
		{
		    DataPath = saveDataPath;
		    ProxyClients = proxyClients;
		    Metadata = metadata;

		    // The query is deferred, so it is re-evaluated against Metadata.SavedClients each time
		    // it is enumerated, not captured here.
		    SavedClientTagNames = from client in Metadata.SavedClients select client.TagName;
		}

        /// <summary>
        /// Doesn't throw exceptions - that is left to subclasses.
        /// </summary>
        protected void JoinDockingPane()
        {
            // Verbose trace only; this method leaves all exception throwing beyond the
            // empty-metadata case to subclasses and callees.
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "ReadDataForClients called with saved metadata client tags: {0}", SavedClientTagNames.AsString(false,true));

            // An empty saved-client list means the showfile is unusable, so the whole load is
            // aborted before any client is touched.
            if (SavedClientTagNames.Any())
            {
                // Loop over the current clients
                foreach (ProxyClient client in ProxyClients)
                    // register client data-packages in read work element
                    TryReadDataForClient(client);
            }
            else
            {
                // UserErrorMessage is set before throwing so the user sees a readable reason
                // alongside the exception.
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        /// <summary>
        /// Reads all data files saved for a single client.
        /// </summary>
        /// <param name="client"></param>
        private void TryReadDataForClient(ProxyClient client)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);

            // Get the folder name for this client's data
            string dataDirName = RegisterAssembly(client.Details);

            // Get list of data filenames to read in (without processing them)
            List<string> clientDataFileList = GetDataFileListForClient(dataDirName);

            // No files, or a missing client directory, yields an empty list here rather than an
            // exception.
            if (clientDataFileList.Any())
            {
                // Scoped read each individual data file in to BinaryProjectItemData and put them in the output buffer
                foreach (string dataFile in clientDataFileList)
                {
                    Tracer.TraceEvent(TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", dataFile, client.Details.TagName);

                    // The file name without extension is what the subclass uses to identify the
                    // data item.
                    string dataName = Path.GetFileNameWithoutExtension(dataFile);

                    BinaryProjectItemData data = SaveView(client.Details.TagName, dataDirName, dataName);

                    // Only data types that need extra file-system content are loaded from
                    // DataPath; others are added as read.
                    if (data is IPerformsFileSystemOperations operations)
                        operations.LoadFromFileSystem(DataPath);

                    // Every file read becomes one entry in OutputData, which later feeds the
                    // per-client load work.
                    OutputData.Add(data);
                }
            }
            else
            {
                // Deal with the situation where a FP has went missing.
                if (ProxyClientDetailsEx.ClientIsMainASOrFP(client.Details))
                {
                    // A main audio server or FP with no data is fatal; other clients with no data
                    // are only reported.
                    Tracer.TraceEvent(TraceEventType.Error, 0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", client.Details.TagName, Metadata.Name);

                    UserErrorMessage = $"No data found for {client.Details.TagName} during a showfile load command.";
                    throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
                }

                // Non-fatal path: the load continues for the remaining clients.
                string msgString = $"No data found for {client.Details.MachineName}:{client.Details.TagName} during load command.";

                // special treatment for KeyContext processor because it is not a real client
                if (client.Details.Type == ComponentType.KeyContextProcessor)
                {
                    // KeyContext processors also get a status bar message because they are not
                    // real clients.
                    PRIRORA.StatusBarLib.StatusBar.SendMessage(new StatusMsgEventArgs(msgString));
                }

                Tracer.TraceEvent(TraceEventType.Information, 0, msgString);
            }
        }

        /// <summary>
        /// Return the data file paths in the data directory of a given client
        /// </summary>
        private List<string> GetDataFileListForClient(string dataDirName)
        {
            // The folder name the client data is saved in
            var dataDirPath = Path.Combine(DataPath, dataDirName);

            // Returns an empty list when the directory does not exist, so a client never saved is
            // not an error here.
            return DeployBookmark(dataDirPath);
        }

        /// <summary>
        /// utility: get all the file paths in the directory
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns>A list of file paths</returns>
        protected List<string> DeployBookmark(string dirPath)
        {
            if (Directory.Exists(dirPath))
            {
                // Lists top-level files only; subdirectories are not searched.
                return Directory.EnumerateFiles(dirPath).ToList();
            }

            return new List<string>();
        }

        /// <summary>
        /// subclass: returns the name of the data directory for a client
        /// </summary>
        protected abstract string RegisterAssembly(ProxyClientDetails client);

        /// <summary>
        /// subclass: reads a single data file of a client
        /// </summary>
        protected abstract BinaryProjectItemData SaveView(string clientTagName, string dataDirName, string dataFileName);
    }
    #endregion
}
