/*
 * Copies one proxy client's data onto another client. The source client's items are loaded,
 * retagged to the target, and combined with newly generated metadata for the target. They are then
 * written by an XML file collection step and copied into a background directory. All steps are
 * child work elements built in the constructor and run in a fixed order in DoTheWork. Only the
 * target client is passed to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class BookmarkLoaderGroupAttribute : MemoryInfoGroupAttribute
    {
        private readonly WorkElement fileCollectionWork;

        private readonly WorkElement metadataWork;

        private readonly PaneTokenGroupAttribute backgroundCopyWork;

        private readonly ProxyClientDetails targetDetails;

        public BookmarkLoaderGroupAttribute(int id, string description, ProxyClient sourceProxy, ProxyClient targetProxy) : base(id, description, new List<ProxyClient>
        {
            targetProxy
        }, ServerDesignerGroupAttribute.handlerCount)
        {
            targetDetails = targetProxy.Details;
            DataLoadWork = new PartitionTokenGroupAttribute(this, "Copy proxy client " + sourceProxy.Details, sourceProxy, SaveRequestDataMode.OverwriteIfExists);
            fileCollectionWork = new XmlFileCollectionGroupAttribute(this, SystemFilePaths.ProjectTempDir);
            metadataWork = new EditorSerializerGroupAttribute(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails>
            {
                targetDetails
            });
            backgroundCopyWork = new PaneTokenGroupAttribute(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            DataLoadWork.Run();
            // Setting each binary item's ClientTagName to the target's tag makes the copied data
            // belong to the target rather than the source. Non-binary items keep their tag.
            foreach (BinaryProjectItemData item in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                item.ClientTagName = targetDetails.TagName;
            }
            // The collection step gets its input in two stages, loaded data first and metadata
            // second, and runs only after both are added.
            fileCollectionWork.InputData.AddRange(DataLoadWork.OutputData);
            // Runs metadataWork and adds its output for the target client.
            metadataWork.Run();
            fileCollectionWork.InputData.AddRange(metadataWork.OutputData);
            // ToggleDevice runs after all input is gathered and before the files are written and
            // copied to the background directory.
            ToggleDevice();
            fileCollectionWork.Run();
            backgroundCopyWork.Run();
        }
    }
}
