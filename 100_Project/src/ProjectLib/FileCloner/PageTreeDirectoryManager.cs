using System.Collections.Generic;
using UtilsLib;
using PRIRORA.TempestUtils;
using System.Linq;
using NetworkTypes;

namespace ProjectLib.FileCloner
{
    /// <summary>
    /// This work element directs the process of copying the
    /// client's application data to the project files
    /// </summary>
    class PageTreeDirectoryManager : FormStreamDirectoryManager
    {
        private readonly WorkElement saveWork;
        private readonly WorkElement metadataWork;
        private readonly PackageResolverDirectoryManager backgroundCopyWork;
        private readonly ProxyClientDetails targetDetails;

        public PageTreeDirectoryManager(int id, string description, ProxyClient source, ProxyClient target)
            : base(id, description, new List<ProxyClient> { target }, TreeNodeInfoDirectoryManager.captionID)
        {
            this.targetDetails = target.Details;
            DataLoadWork = new ViewServiceDirectoryManager(this, "Copy proxy client " + source.Details, source, SaveRequestDataMode.Project);
            saveWork = new DatabaseSerializerDirectoryManager(this, SystemFilePaths.ProjectTempDir);
            metadataWork = new TemplateSerializerDirectoryManager(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { targetDetails });
            backgroundCopyWork = new PackageResolverDirectoryManager(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            // The source client's data is loaded first, then retagged so it is saved as the
            // target's.
            DataLoadWork.Run();
            // fix up the tag names
            foreach (var item in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                item.ClientTagName = targetDetails.TagName;
            }
            // pass the data to the save managers
            saveWork.InputData.AddRange(DataLoadWork.OutputData);
            metadataWork.InputData.AddRange(DataLoadWork.OutputData);
            metadataWork.Run();
            // Metadata output is added before GenerateForm runs; metadataWork is run just above
            // this.
            saveWork.InputData.AddRange(metadataWork.OutputData);

            GenerateForm();
            // save the inputs
            saveWork.Run();
            // and copy to the background directory
            backgroundCopyWork.Run();
        }
    }
}
