using System.IO;

using PRIRORA.ProjectLib;
using PRIRORA.TempestUtils;

namespace Project
{
    /// <summary>
    /// Deletes the temporary project directory of a proxy client.
    /// </summary>
    internal class DockingPaneAttributeEditorSerializer : WorkElement
    {
        /// <summary>
        /// The proxy to connect to.
        /// </summary>
        private readonly ProxyClient valuesPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneAttributeEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The parent WorkElement.
        /// </param>
        /// <param name="cancelAvailable">
        /// An info string, normally used to add to existing lists.
        /// </param>
        /// <param name="containerDisposed">
        /// The proxy client to connect to.
        /// </param>
        public DockingPaneAttributeEditorSerializer(WorkElement parentUri, string cancelAvailable, ProxyClient containerDisposed)
            : base(parentUri, cancelAvailable)
        {
            this.valuesPosition = containerDisposed;
        }

        /// <summary>
        /// Deletes the temporary project directory of the proxy client.
        /// </summary>
        protected override void DoTheWork()
        {
            //// The client's temporary directory.
            var localPath = Path.Combine(SystemFilePaths.ProjectTempDir, this.valuesPosition.Details.TagName);
            // The check keeps the delete from throwing DirectoryNotFoundException when there is
            // nothing to remove.
            if (Directory.Exists(localPath))
            {
                // The deletion is recursive, so all the files and subdirectories of the client's
                // temp folder are removed.
                Directory.Delete(localPath, true);
            }
        }
    }
}
