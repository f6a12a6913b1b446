namespace Project
{
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.ProjectLib;

    using PRIRORA.TempestUtils;

    /// <summary>
    /// Copies one client's saved data to another client by saving from the source, retagging it,
    /// then writing it and fresh metadata to disk.
    /// </summary>
    internal class StreamStackSymbolSite : EmulatorOptionsSymbolSite
    {
        private readonly WorkElement copyWork;

        private readonly WorkElement metadataWork;

        private readonly AddinTableSymbolSite backgroundCopyWork;

        private readonly ProxyClientDetails targetDetails;

        public StreamStackSymbolSite(
            int workId, 
            string description, 
            ProxyClient sourceProxy,
            ProxyClient targetProxy)
            : base(
                workId, 
                description, 
                new System.Collections.Generic.List<ProxyClient>
                {
                    targetProxy
                }, 
                IconServiceSymbolSite.activeSession)
        {
            // Only the target is passed to the base as a client; the source is reached only
            // through the save step.
            this.targetDetails = targetProxy.Details;

            this.DataLoadWork = new AssistantSerializerSymbolSite(this,
                                                       "Copy proxy client " + sourceProxy.Details?.ToString(),
                                                       sourceProxy,
                                                       SaveRequestDataMode.AllData);

            // now copy from the temp directory to the required directory
            this.copyWork = new WindowTypeSymbolSite(this, SystemFilePaths.ProjectTempDir);

            // create synthesized metadata
            this.metadataWork = new TeltanexTableSymbolSite(this, "Create file metadata after sync",
                SystemFilePaths.ProjectTempDir, new System.Collections.Generic.List<ProxyClientDetails> { this.targetDetails });

            this.backgroundCopyWork = new AddinTableSymbolSite(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }


        protected override void DoTheWork()
        {
            // sync,
            this.DataLoadWork.Run();
            
            // retag
            foreach (var proj in this.DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Retagging makes the copied items belong to the target, so they are written and
                // loaded under the target's tag.
                proj.ClientTagName = this.targetDetails.TagName;
            }

            // will be copied to the FS
            this.copyWork.InputData.AddRange(this.DataLoadWork.OutputData);

            // and the meta-data file
            this.metadataWork.Run();
            this.copyWork.InputData.AddRange(this.metadataWork.OutputData);
            
            // copy across
            this.CheckNetwork();
            // The copy runs after the network step, and the background copy runs only after the
            // files are in the temp directory.
            this.copyWork.Run();
            this.backgroundCopyWork.Run();
        }
    }
}
