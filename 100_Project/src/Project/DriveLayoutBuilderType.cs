/*
 * Copies one client's data to another client. DoTheWork loads data from the source client and
 * retags every loaded binary item with the target's TagName. It collects that data, plus freshly
 * built file metadata, for saving, and loads the target through the inherited CloseStream. It then
 * saves the collected data to the project temp directory and copies it to the background
 * directory.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;

    internal class DriveLayoutBuilderType : StreamDesignerBuilderType
    {
        private readonly WorkElement saveWork;
        private readonly WorkElement metadataWork;
        private readonly DialogProviderBuilderType copyToBackgroundWork;
        private readonly ProxyClientDetails targetDetails;

        public DriveLayoutBuilderType(int workId, string name, ProxyClient sourceClient, ProxyClient targetClient) : base(workId, name, new List<ProxyClient> { targetClient }, SymbolProviderBuilderType.parentName)
        {
            this.targetDetails = targetClient.Details;
            base.DataLoadWork = new EmulatorCollectionBuilderType(this, "Copy proxy client " + sourceClient.Details, sourceClient, SaveRequestDataMode.SaveData);
            this.saveWork = new TeltanexListBuilderType(this, SystemFilePaths.ProjectTempDir, null);
            this.metadataWork = new ToolbarInfoBuilderType(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { this.targetDetails });
            this.copyToBackgroundWork = new DialogProviderBuilderType(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            base.DataLoadWork.Run();
            foreach (BinaryProjectItemData item in base.DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Retagging happens before CloseStream, so the target's checks and loads receive
                // items that carry the target's own TagName.
                item.ClientTagName = this.targetDetails.TagName;
            }
            this.saveWork.InputData.AddRange(base.DataLoadWork.OutputData);
            // metadataWork runs here so its output is saved along with the loaded data.
            this.metadataWork.Run();
            this.saveWork.InputData.AddRange(this.metadataWork.OutputData);
            base.CloseStream();
            // Saving follows the load, and the background copy follows saving and reads the same
            // temp directory.
            this.saveWork.Run();
            this.copyToBackgroundWork.Run();
        }
    }
}
