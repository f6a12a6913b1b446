namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.StatusBarLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Abstract base class for use by short-lived workers that require a common attach vectortype workflow 'template',
    /// to process showfile ProjectData to make mods to the kitchen sink. It uses virtual dispatch to leave the processing of binary
    /// data to derived classes. It cater for old and new constructs in the format of the ProjectData file.
    /// </summary>
    internal abstract class VectorTypeActivityQueue : WorkElement
    {
        /// <summary>
        /// Trace source for tracing errors.
        /// </summary>
        protected static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "ReadClientsDataWorkElement", SourceLevels.Information);

        private ProjectMetadata lockPosition;

        private string previousSyncObject;

        private List<ProxyClient> parentFilter;

        private IEnumerable<string> nextValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorTypeActivityQueue" /> class. 
        /// The constructor to attach vectortype the client ProjectData.
        /// </summary>
        /// <param name="queryHeader">
        /// The work this is upon.
        /// </param>
        /// <param name="currentKeywords">
        /// The load path.
        /// </param>
        /// <param name="firstUserData">
        /// The clients to find saved ProjectData for.
        /// </param>
        /// <param name="timerMap">
        /// The show metadata.
        /// </param>
        protected VectorTypeActivityQueue(
            WorkElement queryHeader, 
            string currentKeywords, 
            List<ProxyClient> firstUserData, 
            ProjectMetadata timerMap)
            : base(queryHeader, "Read all client data from file")
        {
            this.DataPath = currentKeywords;
            this.ProxyClients = firstUserData;
            this.Metadata = timerMap;
            // The tag names are computed lazily. Because the v1 reader replaces SavedClients
            // before calling ResolveRegistry, this query sees the new list.
            this.SavedClientTagNames = this.Metadata.SavedClients.Select(savedClient => savedClient.TagName);
        }

        /// <summary>
        /// Gets or sets the metadata read from the file.
        /// </summary>
        protected ProjectMetadata Metadata
        {
            get { return this.lockPosition; }

            private set { this.lockPosition = value; }
        }

        /// <summary>
        /// Gets or sets the directory where the ProjectData is.
        /// </summary>
        protected string DataPath
        {
            get { return this.previousSyncObject; }

            private set { this.previousSyncObject = value; }
        }

        /// <summary>
        /// Gets or sets the clients to attach vectortype ProjectData for.
        /// </summary>
        protected List<ProxyClient> ProxyClients
        {
            get { return this.parentFilter; }

            private set { this.parentFilter = value; }
        }

        /// <summary>
        /// Gets or sets the saved client tag names.
        /// </summary>
        protected IEnumerable<string> SavedClientTagNames
        {
            get { return this.nextValues; }

            private set { this.nextValues = value; }
        }

        /// <summary>
        /// Attempts to find some ProjectData to load into the clients based on the currentKeywords load type and
        /// client types. The different requirements of background, ProjectData load are accommodated
        /// by the code. If ProjectData is found it will be used to instantiate load type workers with an
        /// appropriate input queue to be attach vectortype and operated on when 'process' the process queue decides
        /// its time.
        /// </summary>
        protected void ResolveRegistry()
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose, 
                0, 
                "ReadDataForClients called with saved metadata client tags: {0}", 
                this.SavedClientTagNames.AsString(false, true));

            // A metadata file with no saved clients is an error, not an empty load.
            if (this.SavedClientTagNames.Any())
            {
                foreach (var proxyClient in this.ProxyClients)
                {
                    this.CloseTemplate(proxyClient);
                }
            }
            else
            {
                this.UserErrorMessage = "This showfile has no valid client data.";
                throw new InvalidOperationException("There is no valid saved client data in metadata");
            }
        }

        /// <summary>
        /// Template method for doing the work to attach vectortype ProjectData into load type work workqueables
        /// with appropriate input queue to be attach vectortype and operated on when 'process' the process queue decides
        /// its time.
        /// </summary>
        /// <param name="queryHeader">
        /// The client to load.
        /// </param>
        private void CloseTemplate(ProxyClient queryHeader)
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose, 
                0, 
                "TryReadDataForClient called for {0}", 
                queryHeader.Details.TagName);
            string currentKeywords = this.DisconnectStub(queryHeader.Details);

            //// Follow the showfile metadata per client. If there are no files for a client then it isn't
            //// loaded.
            var vectorTypeActivityQueue = this.DeletePage(currentKeywords);
            // Only the files actually present in the client's directory are read; the metadata
            // list is not checked against them.
            if (vectorTypeActivityQueue.Count > 0)
            {
                foreach (var nextFileQueue in vectorTypeActivityQueue)
                {
                    Tracer.TraceEvent(
                        TraceEventType.Verbose, 
                        0, 
                        "ReadAllDataForClient reading file \"{0}\" for {1}", 
                        nextFileQueue, 
                        queryHeader.Details.TagName);

                    // Now work out the item name from the file name.
                    string bindingToken = Path.GetFileNameWithoutExtension(nextFileQueue);

                    // Call polymorphic method to load the binary contents of the file in memory.
                    // The different types of client have different load methodology sometimes
                    // substituting different filenames from the network name since some places like 
                    // ASes are singleton processes that do specific jobs yet can often have different roles.
                    // This could not be known at project save time since the role the client would
                    // use in future is unknown when saving.
                    var fileData = this.QuoteGroup(queryHeader.Details.TagName, currentKeywords, bindingToken);

                    // Read the file from disk into a MemoryStream for further processing.
                    if (fileData is IPerformsFileSystemOperations baseData)
                    {
                        baseData.LoadFromFileSystem(this.DataPath);
                    }

                    // Add a new binary file item to the output so the load
                    // worker has the right binary data available.
                    this.OutputData.Add(fileData);
                }
            }
            else if (queryHeader.Details.ClientIsMainASOrFP())
            {
                Tracer.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "GetDataFileListForClient did not find any loadable data for client {0} in show {1}", 
                    queryHeader.Details.TagName, 
                    this.Metadata.Name);
                this.UserErrorMessage = "No data found for " + queryHeader.Details.TagName
                                                             + " during a showfile load command.";
                throw new InvalidOperationException("Missing data for local client " + queryHeader.Details.TagName);
            }
            else
            {
                string messageSummary = "No data found for " + queryHeader.Details.MachineName + ":"
                                        + queryHeader.Details.TagName + " during load command.";
                // Only front panels get a status bar message; other client types are traced only.
                if (queryHeader.Details.Type == ComponentType.FrontPanel)
                {
                    StatusBar.SendMessage(
                        new StatusMsgEventArgs(messageSummary, MsgAssignerArgs.StatusMessageDuration.Long));
                }

                Tracer.TraceEvent(TraceEventType.Information, 0, messageSummary);
            }
        }

        /// <summary>
        /// Gets the list of data files in the client's directory below the data path.
        /// </summary>
        /// <param name="queryHeader">
        /// The queryHeader.
        /// </param>
        /// <returns>
        /// The list of file strings.
        /// </returns>
        private List<string> DeletePage(string queryHeader)
        {
            string fileName = Path.Combine(this.DataPath, queryHeader);
            return this.ConnectDrive(fileName);
        }

        /// <summary>
        /// A helper method that builds a list of existing files in the specified directory using the
        /// string path name provided as input.
        /// </summary>
        /// <param name="queryHeader">
        /// A complete path to where files are expected to be - including the 'virtual'  sub directories.
        /// The psuedo sub directories are related to the list of load requests for the client.
        /// </param>
        /// <returns>
        /// The list of file strings.
        /// </returns>
        protected List<string> ConnectDrive(string queryHeader)
        {
            // A missing directory gives an empty list instead of an exception, which is what the
            // per-client "no data" branches rely on.
            return Directory.Exists(queryHeader) ? Directory.EnumerateFiles(queryHeader).ToList() : new List<string>();
        }

        /// <summary>
        /// Get the unprocessed binary data object for later activities.
        /// </summary>
        /// <param name="queryHeader">
        /// The client's tag name.
        /// </param>
        /// <param name="currentKeywords">
        /// The client's identity for data identification.
        /// </param>
        /// <param name="firstUserData">
        /// The item to load.
        /// </param>
        /// <returns>
        /// The BinaryProjectItemData.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Reviewed.")]
        protected abstract BinaryProjectItemData QuoteGroup(string queryHeader, string currentKeywords, string firstUserData);

        /// <summary>
        /// Gets the intended client tag name for the directory naming.
        /// </summary>
        /// <param name="queryHeader">
        /// The client details.
        /// </param>
        /// <returns>
        /// The client tag name.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Reviewed.")]
        protected abstract string DisconnectStub(ProxyClientDetails queryHeader);
    }
}
