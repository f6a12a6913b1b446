using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    using System.Collections.Generic;

    /// <summary>
    /// Copies one client's data to another client. The data is reloaded through the project temp
    /// directory and then copied to the background directory.
    /// </summary>
    internal class StubHelperDatabaseEditor : AspectContextDatabaseEditor
    {
        #region PAPrivateInterfaces

        private readonly WorkElement loadWork;
        private readonly WorkElement metadataWork;
        private readonly CommandCollectionDatabaseEditor copyToBackgroundWork;
        private readonly ProxyClientDetails targetDetails;

        #endregion PAPrivateInterfaces

        #region PAPublicInterfaces

        public StubHelperDatabaseEditor(int position,string description, ProxyClient sourceClient, ProxyClient targetClient)
            : base(position, description, new List<ProxyClient> { targetClient }, XmlFileEditorDatabaseEditor.outputID)
        {
            targetDetails = targetClient.Details;

            DataLoadWork = new EmulatorCollectionDatabaseEditor(this, "Copy proxy client " + sourceClient.Details, sourceClient, SaveRequestDataMode.Load);
            loadWork = new NetworkLoaderDatabaseEditor(this, SystemFilePaths.ProjectTempDir);
            metadataWork = new ControlDesignerDatabaseEditor(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { targetDetails });
            copyToBackgroundWork = new CommandCollectionDatabaseEditor(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        #endregion PAPublicInterfaces

        #region PAProtectedInterfaces

        protected override void DoTheWork()
        {
            // Copy local directory to temp
            DataLoadWork.Run();
            
            // Ignore directories (none used in this instance.)
            foreach (var item in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // The items are retagged so that the load sends them to the target client rather
                // than the source.
                item.ClientTagName = targetDetails.TagName;
            }

            // Reload from temp to PV and FP
            loadWork.InputData.AddRange(DataLoadWork.OutputData);

            // Load the temp directory metadata then delete it
            metadataWork.Run();
            loadWork.InputData.AddRange(metadataWork.OutputData);

            // Load all client files
            UnregisterDrive();
            loadWork.Run();

            // Make copy of data load to background dir after load (to mimic version bump on disk write)
            copyToBackgroundWork.Run();
        }

        #endregion PAProtectedInterfaces
    }
}
