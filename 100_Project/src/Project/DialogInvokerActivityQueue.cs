namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// CreateCollectionActivityQueue for loading the ProjectData for a single client.
    /// </summary>
    internal class DialogInvokerActivityQueue : DialogActivityQueue
    {
        /// <summary>
        /// Trace source for tracing errors.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "LoadClientFromLatestWorkElement", SourceLevels.Information);

        /// <summary>
        /// The client details for the client to load.
        /// </summary>
        private readonly ProxyClientDetails clientDetails;

        /// <summary>
        /// The restore information of the connected clients.
        /// </summary>
        private readonly WindowHelperActivityQueue connectedClients;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogInvokerActivityQueue" /> class.
        /// </summary>
        /// <param name="position">
        /// The identifier for this work element.
        /// </param>
        /// <param name="text">
        /// A description of this work required for tracing.
        /// </param>
        /// <param name="firstUserData">
        /// The client data for the client to load.
        /// </param>
        public DialogInvokerActivityQueue(int position, string text, ProxyClient firstUserData)
            : base(position, text, new List<ProxyClient> { firstUserData })
        {
            // Only the details are kept, not the ProxyClient, because every later lookup against
            // the restore info is keyed by ProxyClientDetails.
            this.clientDetails = firstUserData.Details;
            // The restore info is captured once at construction, so this element keeps using the
            // same instance even if the server's client list is later replaced.
            this.connectedClients = Singleton<Project>.Instance.Server.Clients.RestoreInfo;
        }

        /// <summary>
        /// DoTheWork is called by the Run method of the abstract base class and it is overridden by
        /// this class to restore this client's ProjectData.
        /// </summary>
        protected override void DoTheWork()
        {
            try
            {
                var cacheDataQueue = new QueueInvokerActivityQueue(Tracer);
                // When DeleteStub returns false, no saved data was found for this client, so the
                // fail-safe clear runs instead of a load.
                if (!this.connectedClients.DeleteStub(this.clientDetails, cacheDataQueue))
                {
                    // Fail-safe path: the client is cleared rather than left holding data that no
                    // longer matches any saved show.
                    this.AllocateComponent();
                }
                else
                {
                    // ClearView runs before the load starts, and CloneView runs after it on both
                    // paths, so those two calls bracket this client's restore.
                    this.connectedClients.ClearView(this.clientDetails);
                    this.ListCommand(cacheDataQueue);
                }

                // This runs on both paths, including after the fail-safe clear, but it is skipped
                // if either path throws.
                this.connectedClients.CloneView(this.clientDetails);
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", ex);
                // The exception is rethrown after tracing so the caller still sees the failure;
                // this catch only adds a log entry.
                throw;
            }
        }

        /// <summary>
        /// The cleanup command.
        /// </summary>
        private void AllocateComponent()
        {
            // Server project state is cleared before the clients, so no client is left holding
            // data that the server no longer has.
            Singleton<Project>.Instance.Server.State.ClearProjectData();
            // Unlike the pre-clear in NavigateStub, this clear waits for async tasks and also
            // clears file-system data.
            var clearClients = new ClearClientsWorkElement(
                this,
                "Fail-safe client clear during restore",
                this.ProxyClientsForLoad,
                ClearWaitBehaviour.WaitForAsyncTasks,
                ClearDataBehaviour.ClearClientAndFsData);
            clearClients.Run();
        }

        /// <summary>
        /// ListCommand stub.
        /// </summary>
        /// <param name="lastSerialisedData">
        /// The last Serialised directory.
        /// </param>
        private void ListCommand(QueueInvokerActivityQueue lastSerialisedData)
        {
            // The trace runs first so the source and paths are logged even if the unzip or
            // metadata read throws.
            this.ResolveBookmark(lastSerialisedData);
            // Data from the firstUserData source is an archive, so it is unzipped into the temp
            // directory; any other source is read from the background path directly.
            if (lastSerialisedData.Source == QueueInvokerActivityQueue.PageQueueActivityQueue.firstUserData)
            {
                // DataDirectoryPath must be set before FindBookmark, because the unzip target is
                // read from this property.
                this.DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                this.FindBookmark(lastSerialisedData.CurZipDataPath);
            }
            else
            {
                this.DataDirectoryPath = lastSerialisedData.CurBgndPath;
            }

            // CloneContext must run before NavigateStub, because NavigateStub reads
            // DataLoadWork.OutputData, which only CloneContext fills.
            this.CloneContext();
            this.NavigateStub();
        }

        /// <summary>
        /// Traces the details of the data being restored.
        /// </summary>
        /// <param name="lastSerialisedData">
        /// The last Serialised data.
        /// </param>
        private void ResolveBookmark(QueueInvokerActivityQueue lastSerialisedData)
        {
            string sourceWithQualifier;
            string finalPath;
            if (lastSerialisedData.Source == QueueInvokerActivityQueue.PageQueueActivityQueue.currentKeywords)
            {
                sourceWithQualifier = "background";
                // For background data, both the background directory and the quoted archive path
                // are logged.
                finalPath = lastSerialisedData.CurBgndPath + " \"" + lastSerialisedData.CurZipDataPath + "\"";
            }
            else
            {
                sourceWithQualifier = "user";
                finalPath = lastSerialisedData.CurZipDataPath;
            }

            // The archive path appears twice in the message: once as the final path, and once as
            // the parenthesised value.
            string formattedDetails =
                string.Format(
                    "Restoring last {0} data to {1} from {2} ({3}) {4}",
                    sourceWithQualifier,
                    this.clientDetails.TagName,
                    finalPath,
                    lastSerialisedData.CurZipDataPath,
                    this.connectedClients.ClearStore(this.clientDetails));

            Tracer.TraceEvent(TraceEventType.Information, 0, formattedDetails);
        }

        /// <summary>
        /// UnZip stub.
        /// </summary>
        /// <param name="archivePath">
        /// The path to zip file handle.
        /// </param>
        private void FindBookmark(string archivePath)
        {
            // This runs synchronously, so the files are fully extracted before CloneContext reads
            // the metadata.
            var uncompressWork = new ZipWorkElement(
                this,
                "UnZip data archive",
                archivePath,
                this.DataDirectoryPath,
                ZipMode.Uncompress);
            uncompressWork.Run();
        }
    }
}
