/*
 * Copies a source client's data over to a target client and saves the result. The base class is
 * given only the target client, while DataLoadWork reads from the source client. Run loads the
 * source data and retags each binary item with the target's TagName. It then builds metadata for
 * the target, saves options, saves the data and metadata together, and copies the saved data to
 * the background directory.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

namespace Project
{
    class PaneInvokerMethodTree : DeviceServiceMethodTree
    {
        private readonly WorkElement saveWork;
        private readonly WorkElement metadataWork;
        private readonly StreamMethodTree copyToBackgroundWork;
        private readonly ProxyClientDetails targetDetails;

        public PaneInvokerMethodTree(int key, string dataString, ProxyClient client, ProxyClient targetClient)
            : base(key, dataString, new List<ProxyClient> { targetClient }, FunctionTreeMethodTree.outputCollection)
        {
            // Only the target's details are kept. The source client is used only by DataLoadWork.
            targetDetails = targetClient.Details;
            DataLoadWork = new DomainAttributeMethodTree(
                this, "Copy proxy client " + client.Details, client);
            // The save, the metadata and the background copy all use the project temp directory,
            // so the background copy picks up what the save wrote.
            saveWork = new ActionTokenMethodTree(this, SystemFilePaths.ProjectTempDir);

            metadataWork = new TreeNodeFactoryMethodTree(this, "Create file metadata after sync",
                SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { targetDetails });
            copyToBackgroundWork = new StreamMethodTree(this,
                "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            DataLoadWork.Run();

            foreach (var workElementData in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Retagging comes before the items are added to the save input, so they are saved
                // under the target client rather than the source.
                workElementData.ClientTagName = targetDetails.TagName;
            }
            saveWork.InputData.AddRange(DataLoadWork.OutputData);
            // metadataWork runs after the retagging, so its output is saved along with the data.
            metadataWork.Run();
            saveWork.InputData.AddRange(metadataWork.OutputData);

            SaveOptions();

            saveWork.Run();
            // The background copy runs after the save, so it copies the finished data.
            copyToBackgroundWork.Run();
        }
    }
}
