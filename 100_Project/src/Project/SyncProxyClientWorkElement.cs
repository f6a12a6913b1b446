/*
 * Copies one proxy client's data to another. It saves the source client's items, retags them for
 * the target, and writes them with fresh metadata to the project temp directory before copying
 * that directory to the background store. The base class receives only the target proxy and an
 * empty converter, and DataLoadWork is replaced by a save from the source.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// This class is responsible for creating work elements to sync the data of one proxy client to another.
    /// </summary>
    internal class SyncProxyClientWorkElement : LoadClientsWorkElement
    {
        private readonly WorkElement saveDataWork;
        private readonly WorkElement createMetadataWork;
        private readonly CopyToBackgroundWorkElement copyToBackgroundWork;
        private readonly ProxyClientDetails targetDetails;

        public SyncProxyClientWorkElement(int jobId, string description, ProxyClient sourceProxy, ProxyClient targetProxy)
            : base(jobId, description, new List<ProxyClient> { targetProxy }, RegistryConverterDriveConverter.Empty)
        {
            targetDetails = targetProxy.Details;
            DataLoadWork = new SaveProxyClientWorkElement(this, "Copy proxy client " + sourceProxy.Details?.ToString(), sourceProxy, SaveRequestDataMode.SaveData);
            saveDataWork = new SaveAllClientDataToFsWorkElement(this, SystemFilePaths.ProjectTempDir);
            createMetadataWork = new SaveProjectWorkElement(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir,
                new List<ProxyClientDetails> { targetDetails });
            copyToBackgroundWork = new CopyToBackgroundWorkElement(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            DataLoadWork.Run();

            foreach (BinaryProjectItemData itemData in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Retagging happens in place, before the items are queued for saving, so every
                // saved binary item names the target client.
                itemData.ClientTagName = targetDetails.TagName;
            }

            saveDataWork.InputData.AddRange(DataLoadWork.OutputData);
            createMetadataWork.Run();
            // Metadata built for the target's details is appended after the item data.
            saveDataWork.InputData.AddRange(createMetadataWork.OutputData);

            ShowForm();

            saveDataWork.Run();
            copyToBackgroundWork.Run();
        }
    }
}
