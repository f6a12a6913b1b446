using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace Project
{
    /// <summary>
    /// Copies one client's data onto another client and saves it to the project temp directory.
    /// </summary>
    internal class DeviceStreamConditionSet : AssemblyEditorConditionSet
    {
        private readonly WorkElement saveWork;
        private readonly WorkElement metadataWork;
        private readonly ActivityAttributeConditionSet copyToBackgroundWork;
        private readonly ProxyClientDetails targetDetails;

        public DeviceStreamConditionSet(int workId, string description, ProxyClient sourceProxy,
                                       ProxyClient targetProxy)
            : base(workId, description, new List<ProxyClient> {targetProxy},
                   SolutionDictionaryConditionSet.wrapperLength)
        {
            targetDetails = targetProxy.Details;
            DataLoadWork = new DomainEditorConditionSet(this,
                                                   $"Copy proxy client {sourceProxy.Details}",
                                                   sourceProxy, SaveRequestDataMode.WhoGetsData);
            saveWork = new SolutionResolverConditionSet(this,
                                                         SystemFilePaths.ProjectTempDir);
            metadataWork = new DatabaseResolverConditionSet(this, "Create file metadata after sync",
                                                        SystemFilePaths.ProjectTempDir,
                                                        new List<ProxyClientDetails>
                                                            {targetDetails});
            copyToBackgroundWork = new ActivityAttributeConditionSet(this,
                                                    "Copy to background dir after sync",
                                                    SystemFilePaths.ProjectTempDir);
        }

        protected override void DoTheWork()
        {
            // Loaded items are retagged to the target so they save under the target client, not
            // the source.
            DataLoadWork.Run();
            foreach (var item in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                item.ClientTagName = targetDetails.TagName;
            }
            saveWork.InputData.AddRange(DataLoadWork.OutputData);
            // metadataWork runs here so its output is saved along with the loaded data.
            metadataWork.Run();
            saveWork.InputData.AddRange(metadataWork.OutputData);
            InsertDirectory();
            // Saving comes before the copy to the background directory, which reads what the save
            // wrote.
            saveWork.Run();
            copyToBackgroundWork.Run();
        }
    }
}
