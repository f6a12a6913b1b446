/*
 * Copies one proxy client's data in backup mode, retags every loaded binary item with the sync
 * client's tag, and passes those items, together with newly created file metadata, to a work
 * element that targets the project temp directory. The constructor builds the work elements up
 * front. DoTheWork runs them in a fixed order, with BuildComponent called before the last two
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class ActionFactoryMemoryResolver : IconSettingsMemoryResolver
    {
        private readonly WorkElement _copyBackupDir;
        private readonly WorkElement _createMetadata;
        private readonly PluginTableMemoryResolver _copyToBackgroundWork;
        private readonly ProxyClientDetails _syncClientDetails;
        
        public ActionFactoryMemoryResolver(int baseIndex, string serverPath, ProxyClient client, ProxyClient syncClient)
            : base(baseIndex, serverPath, new List<ProxyClient> {syncClient}, PackageEventArgsMemoryResolver.previousKeywords)
        {
            // Only the sync client's details are used afterwards: for the retag, and for the
            // metadata element.
            _syncClientDetails = syncClient.Details;
            DataLoadWork = new PathConverterMemoryResolver(this, $"Copy proxy client {client.Details}", client, SaveRequestDataMode.Backup);
            _copyBackupDir = new TextFileTypeMemoryResolver(this, SystemFilePaths.ProjectTempDir);
            _createMetadata = new CommandDesignerMemoryResolver(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> {_syncClientDetails});
            _copyToBackgroundWork = new PluginTableMemoryResolver(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            DataLoadWork.Run();

            foreach (BinaryProjectItemData itemData in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Items are retagged before they are handed on below, so everything after this
                // point sees the sync client's tag instead of the tag they were loaded with.
                itemData.ClientTagName = _syncClientDetails.TagName;
            }

            // The metadata element runs first, so its output is added with the loaded data.
            _createMetadata.Run();
            _copyBackupDir.InputData.AddRange(DataLoadWork.OutputData);
            _copyBackupDir.InputData.AddRange(_createMetadata.OutputData);

            BuildComponent();

            // This runs only after both input sets have been added above; running it earlier would
            // leave part of its input out.
            _copyBackupDir.Run();
            _copyToBackgroundWork.Run();
        }
    }
}
