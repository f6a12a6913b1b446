using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    /// <summary>
    /// Copies the cue data of one proxy client to another.
    /// </summary>
    internal class RegistryListEditorSerializer : AddinEditorSerializer
    {
        /// <summary>
        /// The package to send this request to.
        /// </summary>
        private readonly WorkElement outputList;

        /// <summary>
        /// The wrapper element (xml).
        /// </summary>
        private readonly WorkElement wrapperPosition;

        /// <summary>
        /// The BinaryFile work element.
        /// </summary>
        private readonly TextFileCollectionEditorSerializer logMap;

        /// <summary>
        /// The details to send the request to.
        /// </summary>
        private readonly ProxyClientDetails childOutput;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryListEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The identifier passed to the base work element.
        /// </param>
        /// <param name="cancelAvailable">
        /// An info string.
        /// </param>
        /// <param name="containerDisposed">
        /// The client to copy data from.
        /// </param>
        /// <param name="sessionPosition">
        /// The client to copy data to.
        /// </param>
        public RegistryListEditorSerializer(int parentUri, string cancelAvailable, ProxyClient containerDisposed, ProxyClient sessionPosition)
            : base(parentUri, cancelAvailable, new List<ProxyClient> { sessionPosition }, TeltanexOptionsEditorSerializer.parentUri)
        {
            // The target's details are kept so that the copied data can be retagged and its
            // metadata written for that client.
            this.childOutput = sessionPosition.Details;
            // The data is loaded from the source client, with only the cue data requested.
            this.DataLoadWork = new ProcessServiceEditorSerializer(this, "Copy proxy client " + containerDisposed.Details, containerDisposed, SaveRequestDataMode.CueDataOnly);
            this.outputList = new DatabaseLayoutEditorSerializer(this, SystemFilePaths.ProjectTempDir);
            this.wrapperPosition = new ComponentAttributeEditorSerializer(this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails> { this.childOutput });
            this.logMap = new TextFileCollectionEditorSerializer(this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir);
        }

        /// <summary>
        /// Do the work.
        /// </summary>
        protected override void DoTheWork()
        {
            //// Get em.
            this.DataLoadWork.Run();

            //// Set up client id.
            foreach (var cueData in this.DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Retagging makes the copied items belong to the target client instead of the
                // source.
                cueData.ClientTagName = this.childOutput.TagName;
            }

            //// Load the queue location.
            this.outputList.InputData.AddRange(this.DataLoadWork.OutputData);
            this.wrapperPosition.Run();
            // The wrapper's output is added after the cue data.
            this.outputList.InputData.AddRange(this.wrapperPosition.OutputData);

            //// Do it.
            this.FreeToolbar();
            // The output package must run before the copy into the background directory, which
            // works from the same temp directory.
            this.outputList.Run();
            this.logMap.Run();
        }
    }
}
