/*
 * Base for reading saved client data from a show folder into OutputData. ReadDataForClients
 * refuses to run when the metadata lists no saved clients. Otherwise it visits each proxy client,
 * finds its data directory under DataPath through m_GetClientDataDir and opens every file there
 * through m_OpenProjectItemForClient. A client with no files stops the read only when
 * ClientIsMainASOrFP is true for it; other such clients are traced and, for audio servers, shown
 * on the status bar.
 */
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
    abstract internal class ReadClientsDataWorkElement : WorkElement
    {
        protected static readonly SeverityTraceSource ReadClientsDataWorkElementTrace =
            new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information);

        private ProjectMetadata m_projectMetadata;
        private string m_inputDir;
        private List<ProxyClient> m_listProxyClient;
        private IEnumerable<string> m_savedClientTagNames;

        protected abstract BinaryProjectItemData m_OpenProjectItemForClient(string clientTagName,
            string clientDataDir, string itemFilenameWithoutExtension);

        protected abstract string m_GetClientDataDir(ProxyClientDetails clientDetails);

        /// <summary>
        /// The topicName argument becomes DataPath, the folder that client directories are resolved
        /// against, while this element's own topic is fixed text.
        /// </summary>
        protected ReadClientsDataWorkElement(WorkElement parent, string topicName, List<ProxyClient> clientList,
            ProjectMetadata projectFileInfo) : base (parent, "Read all client data from file")
        {
            DataPath = topicName;
            ProxyClients = clientList;
            Metadata = projectFileInfo;

            // Select is deferred, so the tag names are read from Metadata.SavedClients each time
            // the sequence is enumerated.
            SavedClientTagNames = Metadata.SavedClients.Select(cd => cd.TagName);
        }

        protected ProjectMetadata Metadata
        {
            get { return m_projectMetadata; }
            private set { m_projectMetadata = value; }
        }
        protected string DataPath
        {
            get { return m_inputDir; }
            private set { m_inputDir = value; }
        }
        protected List<ProxyClient> ProxyClients
        {
            get { return m_listProxyClient; }
            private set { m_listProxyClient = value; }
        }
        protected IEnumerable<string> SavedClientTagNames
        {
            get { return m_savedClientTagNames; }
            private set { m_savedClientTagNames = value; }
        }

        protected void ReadDataForClients()
        {
            ReadClientsDataWorkElementTrace.TraceEvent(TraceEventType.Verbose, 0, "ReadDataForClients called with saved metadata client tags: {0}", SavedClientTagNames.AsString(false, true, " "));
            // An empty saved-client list stops the whole read with a user message before any
            // client is visited.
            if (SavedClientTagNames.Any())
            {
                foreach (ProxyClient client in ProxyClients)
                {
                    m_TryReadDataForClient(client);
                }
            }
            else
            {
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void m_TryReadDataForClient(ProxyClient proxyClient)
        {
            ReadClientsDataWorkElementTrace.TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", proxyClient.Details.TagName);
            string clientDataDir = m_GetClientDataDir(proxyClient.Details);

            List<string> files = m_GetDataFileListForClient(clientDataDir);
            if(files.Any())
            {
                foreach (string fileName in files)
                {
                    ReadClientsDataWorkElementTrace.TraceEvent(
                        TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", fileName,
                        proxyClient.Details.TagName);
                    // Only the base name is passed on; for example, 'Scene1.bin' becomes 'Scene1'.
                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                    BinaryProjectItemData item = m_OpenProjectItemForClient(proxyClient.Details.TagName,
                        clientDataDir, filenameWithoutExtension);
                    (item as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);
                    OutputData.Add(item);
                }
            }
            else
            {
                // Missing data is fatal only for clients accepted by ClientIsMainASOrFP; the read
                // continues past any other client.
                if (ProxyClientDetailsEx.ClientIsMainASOrFP(proxyClient.Details))
                {
                    ReadClientsDataWorkElementTrace.TraceEvent(TraceEventType.Error, 0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", proxyClient.Details.TagName, Metadata.Name);
                    UserErrorMessage =
                        $"No data found for {proxyClient.Details.TagName} during a showfile load command.";
                    throw new InvalidOperationException("Missing data for local client " + proxyClient.Details.TagName);
                }
                var message = string.Format("No data found for {0}:{1} during load command.",
                    proxyClient.Details.MachineName, proxyClient.Details.TagName);
                // Only audio servers also get an extended status bar message; every other client
                // is just traced at Information level.
                if (proxyClient.Details.Type == ComponentType.AudioServer)
                {
                    PRIRORA.StatusBarLib.StatusBar.SendMessage(new StatusMsgEventArgs(message, StatusMessageDuration.Extended));
                }
                ReadClientsDataWorkElementTrace.TraceEvent(TraceEventType.Information, 0, message);
            }
        }

        private List<string> m_GetDataFileListForClient(string clientDataDir)
        {
            // For example, DataPath 'Shows/A' and directory 'AS1' give 'Shows/A/AS1'. As with any
            // Path.Combine call, a rooted clientDataDir replaces DataPath entirely.
            string clientPath = Path.Combine(DataPath, clientDataDir);
            return ReadFilesFromDir(clientPath);
        }
        protected List<string> ReadFilesFromDir(string dir)
        {
            // A missing directory gives an empty list rather than an exception, which sends the
            // client to the no-data branch. Subdirectories are not searched.
            if (Directory.Exists(dir))
            {
                return Directory.EnumerateFiles(dir).ToList();
            }
            return new List<string>();
        }
    }
}
