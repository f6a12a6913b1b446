/*
 * Reads saved per-client data files from a directory and turns each file into a
 * BinaryProjectItemData placed in OutputData; it also provides a base for work acting on a single
 * proxy client. For the reader, subclasses supply the directory name for a client and the item
 * object for a file. IncreaseImage then walks every client, and it fails outright when the
 * metadata lists no saved clients or when a main client has no files. The single-client base
 * queries a client's item status through a synchronous work request and builds
 * wait-for-load-completion elements for those items.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;

namespace Project {
    /// <summary>
    /// WorkElement to read all saved data from a file and populate a proxy client with it.
    /// </summary>
    internal abstract class DeploymentAttributeEditorSerializer : WorkElement {
        #region Private Fields

        private ProjectMetadata metadata;
        private string dataPath;
        private List<ProxyClient> proxyClients;
        /// <summary>
        /// Built lazily from Metadata.SavedClients, so it is re-evaluated on each enumeration
        /// rather than stored as a list.
        /// </summary>
        private IEnumerable<string> savedClientTagNames;

        #endregion Private Fields

        #region Protected Fields

        protected static readonly SeverityTraceSource cancelAvailable = new SeverityTraceSource("ReadClientsDataWorkElement", SourceLevels.Information);

        #endregion Protected Fields

        #region Protected Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Parent WorkElement</param>
        /// <param name="path">directory holding the saved data</param>
        /// <param name="clients">clients to read data for</param>
        /// <param name="projectMetadata">metadata of the saved project</param>
        protected DeploymentAttributeEditorSerializer(WorkElement parent, string path, List<ProxyClient> clients, ProjectMetadata projectMetadata)
            : base(parent, "Read all client data from file") {
            DataPath = path;
            ProxyClients = clients;
            Metadata = projectMetadata;
            SavedClientTagNames = Metadata.SavedClients.Select(details => details.TagName);
        }

        #endregion Protected Constructors

        #region Protected Properties

        /// <summary>
        /// Gets a reference to the project metadata parsed from the xml file.
        /// </summary>
        protected ProjectMetadata Metadata {
            get {
                return metadata;
            }

            private set {
                metadata = value;
            }
        }

        protected string DataPath {
            get {
                return dataPath;
            }

            private set {
                dataPath = value;
            }
        }

        protected List<ProxyClient> ProxyClients {
            get {
                return proxyClients;
            }

            private set {
                proxyClients = value;
            }
        }

        protected IEnumerable<string> SavedClientTagNames {
            get {
                return savedClientTagNames;
            }

            private set {
                savedClientTagNames = value;
            }
        }

        #endregion Protected Properties

        #region Protected Methods

        protected void IncreaseImage() {
            ((TraceSource)cancelAvailable).TraceEvent(TraceEventType.Verbose, 0,
                "ReadDataForClients called with saved metadata client tags: {0}",
                SavedClientTagNames.AsString(false, true, " "));

            //  need to check that we have data to send for each client
            if (SavedClientTagNames.Any()) {
                foreach (ProxyClient loc_proxy in ProxyClients) {
                    TryReadDataForClient(loc_proxy);
                }
            } else {
                // The user-facing text is set before the throw; the exception carries a separate
                // internal message.
                UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        private void TryReadDataForClient(ProxyClient client) {
            ((TraceSource)cancelAvailable).TraceEvent(TraceEventType.Verbose, 0, "TryReadDataForClient called for {0}", client.Details.TagName);

            // The directory name comes from the subclass; files are then looked up under DataPath
            // joined with it.
            string connectedDir = CleanAddin(client.Details);

            List<string> fileLst = GetDataFileListForClient(connectedDir);
            // A missing directory and an empty one both give zero files, since ExtractVector
            // returns an empty list when the directory does not exist.
            if (fileLst.Count > 0 ) {
                foreach (string file in fileLst) {
                    ((TraceSource)cancelAvailable).TraceEvent(TraceEventType.Verbose, 0, "ReadAllDataForClient reading file \"{0}\" for {1}", file, client.Details.TagName);

                    // Example: DataPath "D", client directory "c1" and file "D/c1/gain.dat" give
                    // item file name "gain", which is passed to PublishOptions with the client tag
                    // and "c1".
                    string itemFileName = Path.GetFileNameWithoutExtension(file);

                    BinaryProjectItemData fileData = PublishOptions(client.Details.TagName, connectedDir, itemFileName);

                    (fileData as IPerformsFileSystemOperations)?.LoadFromFileSystem(DataPath);

                    // Items that implement IPerformsFileSystemOperations have loaded their own
                    // content from DataPath before being added; others are added as created.
                    OutputData.Add(fileData);
                }
            } else  {
                // Only clients for which ClientIsMainASOrFP is true abort the whole read; other
                // clients without files are skipped after a message.
                if (client.Details.ClientIsMainASOrFP()) {
                    ((TraceSource)cancelAvailable).TraceEvent(TraceEventType.Error, 0, "GetDataFileListForClient did not find any loadable data for client {0} in show {1}",
                                                                                                                client.Details.TagName, Metadata.Name);
                    UserErrorMessage = "No data found for " + client.Details.TagName + " during a showfile load command.";
                    throw new InvalidOperationException("Missing data for local client " + client.Details.TagName);
                } else {
                    string errMsg = "No data found for " + client.Details.MachineName + ":" + client.Details.TagName + " during load command.";
                    if (client.Details.Type == ComponentType.CT_GUI) {
                        // Only GUI clients also show the message on the status bar; every skipped
                        // client gets the Information trace.
                        StatusBar.SendMessage(new StatusMsgEventArgs(errMsg, MsgAssignerArgs.StatusMessageDuration.StatusMessageDurationLong));
                    }


                    ((TraceSource)cancelAvailable).TraceEvent(TraceEventType.Information, 0, errMsg);
                }
            }
        }

        private List<string> GetDataFileListForClient(string clientDirectory) {
            //  read all data and store it

            string loc_tmplPbDir = Path.Combine(DataPath, clientDirectory);
            return ExtractVector(loc_tmplPbDir);
        }

        protected abstract BinaryProjectItemData PublishOptions(string clientTagName, string clientDirectory, string itemFileName);

        protected abstract string CleanAddin(ProxyClientDetails details);

        #endregion Protected Methods

        protected List<string> ExtractVector(string directory) {
            // Lists every file directly in the directory, not in subdirectories, with no extension
            // filter.
            return Directory.Exists(directory) ? Directory.EnumerateFiles(directory).ToList() : new List<string>();
        }
    }



    /// <summary>
    /// Base class for WorkElements acting on a single proxy client, providing item status queries and load completion waits
    /// </summary>
    internal abstract class ToolboxFactoryEditorSerializer : WorkElement {
        private ProxyClient proxy;

        protected ToolboxFactoryEditorSerializer(WorkElement parent, string description, ProxyClient client) : base(parent, description) {
            Proxy = client;
        }

        protected ProxyClient Proxy {
            get {
                return proxy;
            }

            set {
                proxy = value;
            }
        }
        /// <summary>
        /// Builds, but does not run, one wait element per status item, each waiting on that item
        /// name for this client's tag; the caller decides when they run.
        /// </summary>
        protected IEnumerable<ClientWorkElement> AllocateContext(IEnumerable<ProjectItemStatusData> statusItems) {
            List<ClientWorkElement> res = new List<ClientWorkElement>();
            foreach (ProjectItemStatusData loc_statItem in statusItems) {
                WaitForLoadCompletionWorkRequest waitCmd = new WaitForLoadCompletionWorkRequest(loc_statItem.ItemName, Proxy.Details.TagName);
                res.Add(new ClientWorkElement(this, Proxy, waitCmd));
            }

            return res;
        }

        protected List<ProjectItemStatusData> ReduceQueue() {
            ClientWorkElement getStatusWe = new ClientWorkElement(this, Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
            // Runs synchronously, so the status request is sent as soon as this method is called.
            getStatusWe.Run();

            // Items of type FailMessage are dropped, so callers see only real project items; the
            // list is empty if the reply holds no status data.
            return getStatusWe.OutputData.OfType<ProjectItemStatusData>().Where(item => item.ItemType != ProjectItemType.FailMessage).ToList();
        }

    }
}
