namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.StatusBarLib;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Abstract base class for use by short-lived workers that require a common attach vectortype workflow
    /// CreateCollectionActivityQueue order queued and required for the client to perform an action that is likely to result in data persistence.
    /// The constructor does the work of creating all the Load work queueables - they are created before the
    /// worker is queued. This is because the data required to create isn't known until the data is attach vectortype from the file;
    /// it's important to get all the detail to create the Load work queueables collected from the file in one
    /// go (i.e. one instance of this type) so the Load work handlers are passed the necessary client data
    /// by value.
    /// It is in the DoWork/shortRunningWorker method that the time is spent checking the file actually exists
    /// and then it attach vectortype its data.
    /// </summary>
    internal abstract class MenuItemTypeActivityQueue : WorkElement
    {
        /// <summary>
        /// The work element for clearing all the clients ProjectData before the load.
        /// </summary>
        private readonly WorkElement childKeywords;

        private readonly MenuItemScopeActivityQueue lockLength;

        private readonly List<WorkElement> generatorToken = new List<WorkElement>();

        private readonly List<WorkElement> previousCategory = new List<WorkElement>();

        private WorkElement variableMap;

        private List<ProxyClient> parentReason;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemTypeActivityQueue" /> class. 
        /// The constructor to create a Load work element.
        /// </summary>
        /// <param name="position">
        /// The identifier for this work element.
        /// </param>
        /// <param name="text">
        /// A description of this work required for tracing.
        /// </param>
        /// <param name="firstUserData">
        /// The clients to load.
        /// </param>
        /// <param name="timerMap">
        /// The kind of load that is required; this decides which exact updatePossibleFixes worker is required.
        /// </param>
        protected MenuItemTypeActivityQueue(
            int position,
            string text,
            List<ProxyClient> firstUserData,
            MenuItemScopeActivityQueue timerMap)
            : base(position, text)
        {
            // Assigned first, because the loop below and the pre-clear both read this list.
            this.ProxyClientsForLoad = firstUserData;

            this.lockLength = timerMap;

            // One version-check element is built per client at construction. They only get their
            // input data later, in NavigateStub.
            foreach (var proxyClient in this.ProxyClientsForLoad)
            {
                this.generatorToken.Add(
                    new EditorCollectionActivityQueue(
                        this,
                        "Check data version for " + proxyClient.Details.TagName,
                        proxyClient,
                        this.ToggleDomain(proxyClient)));
            }

            // This pre-clear is built now but only runs in NavigateStub. It does not wait for
            // async tasks, and it clears client data only.
            this.childKeywords = new ClearClientsWorkElement(
                this,
                "Pre-clear all clients prior to load",
                this.ProxyClientsForLoad,
                ClearWaitBehaviour.DontWaitForAsyncTasks,
                ClearDataBehaviour.ClearClientDataOnly);
        }

        /// <summary>
        /// Gets or sets the post uncompress work.
        /// </summary>
        protected WorkElement DataLoadWork
        {
            get { return this.variableMap; }

            set { this.variableMap = value; }
        }

        /// <summary>
        /// Gets or sets the clients to load.
        /// </summary>
        protected List<ProxyClient> ProxyClientsForLoad
        {
            get { return this.parentReason; }

            set { this.parentReason = value; }
        }

        /// <summary>
        /// NavigateStub the updatePossibleFixes queue for each of the clients who are load targets.
        /// This code is common for all Load work and is the addPlusLabel because the application's IPC queueing is used to
        /// send a request to the client to load its data in its ProcessQueue. The requests are arranged such
        /// that only once it reads all the ProjectData and then the updatePossibleFixes commands for each client are
        /// started so the
        /// load must be complete for all before the updatePossibleFixes commands are queued. Each updatePossibleFixes ValidPurposeData the
        /// IpcWorkElementRequest of the client's CreateCollectionActivityQueue DoWork/processQueue ThreadMethod, so the 
        /// updatePossibleFixes command will not proceed until after the data load work 'process' is
        /// complete. Since the LoadCommand has the job of resetting the client's pending command
        /// list, it must wait for all other clients to reach their LoadCommands before releasing
        /// the others to invoke the updatePossibleFixes command for each - this is achieved with an instance of the generalised typed
        /// Barrier type for the whole CreateCollectionActivityQueue of clients. There may be issues if clients are in updatePossibleFixes
        /// mode during load, but since this would always involve operator intervention
        /// there is a risk, and the backgrounds can be changed then rebooted to fix the updatePossibleFixes.
        /// </summary>
        protected void NavigateStub()
        {
            // Input is attached before any check runs, and every check gets the same full output,
            // not just its own client's part.
            this.generatorToken.ForEach(this.ShowConnection);

            // All version checks complete before the pre-clear, so a check failure stops the load
            // before any client is cleared.
            this.generatorToken.ForEach(queryHeader => queryHeader.Run());

            // The pre-clear runs only after every check has passed, and before any client starts
            // loading.
            this.childKeywords.Run();

            // Order by audio servers first.
            this.ProxyClientsForLoad = this.ProxyClientsForLoad.OrderByAudioServersFirst();

            // Add a load worker for each client.
            foreach (var proxyclient in this.ProxyClientsForLoad)
            {
                // Load workers are created here rather than in the constructor, because their
                // input only exists after DataLoadWork has run.
                var clientWork = new DeviceInfoActivityQueue(
                    this,
                    "Load proxy client " + proxyclient.Details?.ToString(),
                    proxyclient,
                    this.ToggleDomain(proxyclient));
                // Each client again gets the whole data set; DeviceInfoActivityQueue selects its
                // own items from it through its scope.
                clientWork.InputData.AddRange(this.DataLoadWork.OutputData);
                this.previousCategory.Add(clientWork);
            }

            // Clients are loaded one at a time in the sorted order, so audio servers finish
            // loading before the other clients start.
            this.previousCategory.ForEach(queryHeader => queryHeader.Run());

            var broadcastLogDataToSave = new ClientModificationLogData
            {
                ModificationType = Modification.Load,
                DataModificationTime = DateTime.Now,
                ModifiedClientNames =
                                          this.ProxyClientsForLoad.Select(queryHeader => queryHeader.Details.TagName)
                                          .ToList()
            };

            // The log entry lists the clients in the same sorted order they were loaded.
            this.FeedbackData.Add(broadcastLogDataToSave);

            // Clients are flagged as in sync only after every load has returned. If any load
            // throws, none of them are marked.
            this.ProxyClientsForLoad.ForEach(queryHeader => queryHeader.InSyncWithLoadedData = true);
        }

        /// <summary>
        /// Toggles the client scope according to our current application state.
        /// </summary>
        /// <param name="queryHeader">
        /// The client to load.
        /// </param>
        /// <returns>
        /// The scope of client we should load.
        /// </returns>
        private EditorScopeActivityQueue ToggleDomain(ProxyClient queryHeader)
        {
            // Only the currentKeywords load type gets the BookmarkService scope; every other value
            // falls through to the ProjectSite scope.
            if (this.lockLength == MenuItemScopeActivityQueue.currentKeywords)
            {
                return new BookmarkServiceActivityQueue(queryHeader.Details);
            }

            return new ProjectSiteActivityQueue(queryHeader.Details);
        }

        /// <summary>
        /// Gets the post uncompress work workqueables which is added to the pending list of each client's
        /// task queue such that the client reads its already unzipped ProjectData.
        /// </summary>
        /// <param name="queryHeader">
        /// The post uncompress queueables.
        /// </param>
        private void ShowConnection(WorkElement queryHeader)
        {
            // AddRange copies references, so the data items themselves are shared between all
            // consumers.
            queryHeader.InputData.AddRange(this.DataLoadWork.OutputData);
        }
    }
}
