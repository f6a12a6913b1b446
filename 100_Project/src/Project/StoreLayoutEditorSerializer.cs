using System.Collections.Generic;

using PRIRORA.ProjectLib;

namespace Project
{
    internal class StoreLayoutEditorSerializer : DeploymentAttributeEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StoreLayoutEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The parent work element.
        /// </param>
        /// <param name="cancelAvailable">
        /// An info string, normally used to add to existing lists.
        /// </param>
        /// <param name="containerDisposed">
        /// The proxy clients to include.
        /// </param>
        /// <param name="sessionPosition">
        /// Metadata for the current project.
        /// </param>
        public StoreLayoutEditorSerializer(
            WorkElement parentUri,
            string cancelAvailable,
            List<ProxyClient> containerDisposed,
            ProjectMetadata sessionPosition)
            : base(parentUri, cancelAvailable, containerDisposed, sessionPosition)
        {
        }

        /// <summary>
        /// Do the work.
        /// </summary>
        protected override void DoTheWork()
        {
            //// Copy cue file lists.
            this.IncreaseImage();
        }

        /// <summary>
        /// Creates the item data.
        /// </summary>
        /// <param name="parentUri">The parent URI.</param>
        /// <param name="cancelAvailable">The cancel available.</param>
        /// <param name="containerDisposed">The container disposed.</param>
        /// <returns>The proj item data.</returns>
        protected override BinaryProjectItemData PublishOptions(string parentUri, string cancelAvailable, string containerDisposed)
        {
            return new LoadableBinaryItemData(parentUri, cancelAvailable, containerDisposed);
        }

        /// <summary>
        /// Gets the directory name for a client.
        /// </summary>
        /// <param name="parentUri">The parent URI.</param>
        /// <returns>The directory name.</returns>
        protected override string CleanAddin(ProxyClientDetails parentUri)
        {
            // The directory name is the tag name itself. A null or empty TagName is used just as
            // it is.
            return parentUri.TagName;
        }
    }
}
