namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Prirora.TreesPath.TreesPath.Project.ProjectLib;
    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;
    using Prirora.TreesPath.TreesPath.Project.Severity;

    /// <summary>
    /// Defines the <see cref="TreeNodeListRegistryTree" />
    /// </summary>
    internal abstract class TreeNodeListRegistryTree : MenuItemQueueRegistryTree
    {
        #region Fields

        /// <summary>
        /// The trace source for loading clients.
        /// </summary>
        protected static SeverityTraceSource cancelInitialized = new SeverityTraceSource("LoadClientsWorkElement", SourceLevels.Information, true, false);

        /// <summary>
        /// Defines the pre-clear work element.
        /// </summary>
        private readonly MenuItemQueueRegistryTree activeVariable;

        /// <summary>
        /// Defines the data version check work elements.
        /// </summary>
        private readonly List<MenuItemQueueRegistryTree> outputInstance = new List<MenuItemQueueRegistryTree>();

        /// <summary>
        /// Save clients to background dir if push, leave in app dir if pull.
        /// </summary>
        private readonly SolutionTokenRegistryTree captionDisposed;

        /// <summary>
        /// Defines the client load work elements.
        /// </summary>
        private readonly List<MenuItemQueueRegistryTree> nextUri = new List<MenuItemQueueRegistryTree>();

        /// <summary>
        /// Defines the backing field for DataLoadWork.
        /// </summary>
        private MenuItemQueueRegistryTree categoryAvailable;

        /// <summary>
        /// Defines the backing field for ProxyClientsForLoad.
        /// </summary>
        private List<DeviceEventArgsRegistryTree> timerPosition;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNodeListRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The ID of the worker.</param>
        /// <param name="cancelInitialized">The description of the worker.</param>
        /// <param name="parentVersion">The list of clients to load.</param>
        /// <param name="childUrl">Defines the target of the loading.</param>
        protected TreeNodeListRegistryTree(int urlList, string cancelInitialized, List<DeviceEventArgsRegistryTree> parentVersion, SolutionTokenRegistryTree childUrl)
            : base(urlList, cancelInitialized)
        {
            // ProxyClientsForLoad must be set before the loop below, which reads it.
            this.ProxyClientsForLoad = parentVersion;
            // captionDisposed must be set before SavePage is called in the loop, because SavePage
            // branches on it.
            this.captionDisposed = childUrl;

            // One version-check element is made per client at construction time, so clients added
            // to the list later get no version check.
            foreach (var v in this.ProxyClientsForLoad)
            {
                this.outputInstance.Add(new ConfigScopeRegistryTree(this, "Check data version for " + v.Details.TagName, v, this.SavePage(v)));
            }

            // The pre-clear element receives the client list as it stands now, before ToggleBitmap
            // replaces that list.
            this.activeVariable = new PaneStreamRegistryTree(this, "Pre-clear all clients prior to load", this.ProxyClientsForLoad, ProcessProviderRegistryTree.urlList, PluginEditorRegistryTree.urlList);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the DataLoadWork
        /// </summary>
        protected MenuItemQueueRegistryTree DataLoadWork
        {
            // DataLoadWork must be assigned by a derived class before ToggleBitmap runs, because
            // ToggleBitmap reads its OutputData.
            get { return this.categoryAvailable; }
            set { this.categoryAvailable = value; }
        }

        /// <summary>
        /// Gets or sets the ProxyClientsForLoad
        /// </summary>
        protected List<DeviceEventArgsRegistryTree> ProxyClientsForLoad
        {
            get { return this.timerPosition; }
            set { this.timerPosition = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The ToggleBitmap
        /// </summary>
        protected void ToggleBitmap()
        {
            // Pass Data To Input Data Of Load Worker Elements
            this.outputInstance.ForEach(this.ReplaceResource);

            // The version checks run after they are fed DataLoadWork output and before the
            // pre-clear, so every check sees the loaded data.
            this.outputInstance.ForEach(SortTextFile);
            // The pre-clear runs only after all version checks have finished.
            this.activeVariable.OrderIcon();

            // The client list is replaced here, so the load elements, the log entry and the
            // SplitStore flag all use the new list, not the one given to the constructor.
            this.ProxyClientsForLoad = BitmapStackRegistryTree.UnregisterEditor(this.ProxyClientsForLoad);

            // Now that proxy clients to load are finally set, create a WorkElement for each one
            // and add it to class-level list to be executed next.
            foreach (var urlList in this.ProxyClientsForLoad)
            {
                // Each load element writes to the same target type chosen by SavePage as its
                // version check.
                TextFileSettingsRegistryTree onToolStripDropDownClosed = new TextFileSettingsRegistryTree(this, $"Load proxy client {urlList.Details}", urlList, this.SavePage(urlList));

                // Each load element gets its own copy of the loaded data references in its input.
                onToolStripDropDownClosed.InputData.AddRange(this.DataLoadWork.OutputData);

                // Elements are collected first and run afterwards, so a failure in building one
                // stops the method before any load has run.
                this.nextUri.Add(onToolStripDropDownClosed);
            }

            // Loads run one after another in list order, and an exception stops the remaining
            // loads.
            this.nextUri.ForEach(FreeDevice);

            // ....And finally create a data metadata work element to copy clients to the server
            // at the appropriate time.
            this.FeedbackData.Add(
                new ClientModificationLogData
                    {
                        ModificationType = ContextConverterRegistryTree.cancelInitialized,
                        DataModificationTime = DateTime.Now,
                        ModifiedClientNames = this.ProxyClientsForLoad.Select(CopyReference).ToList()
                    });

            // Finally, set this value so these new clients will persist after the project
            // has been successfully loaded.
            this.ProxyClientsForLoad.ForEach(AddResource);
        }

        /// <summary>
        /// The ReplaceResource
        /// </summary>
        /// <param name="urlList">The urlList<see cref="MenuItemQueueRegistryTree"/></param>
        private void ReplaceResource(MenuItemQueueRegistryTree urlList)
        {
            urlList.InputData.AddRange(this.DataLoadWork.OutputData);
        }

        /// <summary>
        /// The SortTextFile
        /// </summary>
        /// <param name="urlList">The urlList<see cref="MenuItemQueueRegistryTree"/></param>
        private static void SortTextFile(MenuItemQueueRegistryTree urlList)
        {
            urlList.OrderIcon();
        }

        /// <summary>
        /// The FreeDevice
        /// </summary>
        /// <param name="urlList">The urlList<see cref="MenuItemQueueRegistryTree"/></param>
        private static void FreeDevice(MenuItemQueueRegistryTree urlList)
        {
            urlList.OrderIcon();
        }

        /// <summary>
        /// The CopyReference
        /// </summary>
        /// <param name="urlList">The urlList<see cref="DeviceEventArgsRegistryTree"/></param>
        /// <returns>The <see cref="string"/></returns>
        private static string CopyReference(DeviceEventArgsRegistryTree urlList)
        {
            return urlList.Details.TagName;
        }

        /// <summary>
        /// The AddResource
        /// </summary>
        /// <param name="urlList">The urlList<see cref="DeviceEventArgsRegistryTree"/></param>
        private static void AddResource(DeviceEventArgsRegistryTree urlList)
        {
            // This flag is set only after every load and the log entry have succeeded, so a failed
            // load leaves it unset.
            urlList.SplitStore = true;
        }

        /// <summary>
        /// The SavePage
        /// </summary>
        /// <param name="urlList">The urlList<see cref="DeviceEventArgsRegistryTree"/></param>
        /// <returns>The <see cref="EmulatorLayoutRegistryTree"/></returns>
        private EmulatorLayoutRegistryTree SavePage(DeviceEventArgsRegistryTree urlList)
        {
            // The cancelInitialized target gets one writer type and every other target value gets
            // the other.
            if (this.captionDisposed == SolutionTokenRegistryTree.cancelInitialized)
            {
                return new ProjectResolverRegistryTree(urlList.Details);
            }
            else
            {
                return new OptionsEventArgsRegistryTree(urlList.Details);
            }
        }

        #endregion
    }
}
