namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using PRIRORA.ProjectLib;

    /// <summary>
    /// Loads client files.
    /// </summary>
    internal class DialogTokenActivityQueue : VectorTypeActivityQueue
    {
        #region ctors

        /// <inheritdoc />
        public DialogTokenActivityQueue(WorkElement parentForErrorAndInfo, string description, List<ProxyClient> proxyClients, ProjectMetadata update) : base(parentForErrorAndInfo, description, proxyClients, update)
        {
        }

        #endregion

        #region methods

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            // Stale client folders are removed before the legacy names, so both passes run against
            // the same data path.
            this.DeleteClientDirectories();
            // This pass runs after DeleteClientDirectories, whose own failures propagate; failures
            // here are only logged.
            this.DeleteLegacyDirectoryNames();
        }

        /// <summary>
        /// Generate batches of client load data.
        /// </summary>
        /// <param name="clientTagName">
        /// </param>
        /// <param name="itemName">
        /// </param>
        /// <param name="itemTempPath">
        /// </param>
        /// <returns>
        /// </returns>
        protected override BinaryProjectItemData GetBinaryProjectItemData(string clientTagName, string itemName, string itemTempPath)
        {
            // Each item becomes loadable data tagged with the client it belongs to.
            return new LoadableBinaryItemData(clientTagName, itemName, itemTempPath);
        }

        /// <summary>
        /// Make the directory name that the client processor used.
        /// This might be used both for making dirs and for deleting them.
        /// This function is here so that the GetDataFileDir and DeleteLegacyDirectoryNames functions
        /// can use the same code to make the directory name.
        /// </summary>
        /// <param name="pd">
        /// The pd.
        /// </param>
        /// <returns>
        /// </returns>
        protected override string MakeClientDirectoryString(ProxyClientDetails pd)
        {
            // A local client always maps to index 0, so a local and a remote client of the same
            // type at network index 0 share one directory name.
            uint num = pd.IsLocal ? 0 : pd.NetworkIndex;
            // For example, a remote client of type T at network index 3 gives "T3".
            return $"{pd.Type.ToString()}{num}";
        }

        /// <summary>
        /// Delete legacy client directories.
        /// </summary>
        private void DeleteLegacyDirectoryNames()
        {
            try
            {
                // Make a list of dir names and delete them if they exist
                foreach (ProxyClient proxyClient in this.ProxyClients)
                {
                    // The name is built the same way it was when the client wrote its data, so
                    // only directories that client would have used are matched.
                    string clientDirname = this.MakeClientDirectoryString(proxyClient.Details);
                    string dirPath = Path.Combine(this.DataPath, clientDirname);
                    if (Directory.Exists(dirPath))
                    {
                        VectorTypeActivityQueue.nextReason.TraceEvent(TraceEventType.Information, 0, "Deleting {0} because proxy will save an new v5 dir name", dirPath);
                        // The delete is recursive, so everything under the client folder goes.
                        Directory.Delete(dirPath, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure ends the whole loop, leaving later clients' directories in place,
                // and is logged but not rethrown.
                VectorTypeActivityQueue.nextReason.TraceEvent(TraceEventType.Error, 0, "DeleteLegacyDirectoryNames threw {0}", e);
            }
        }

        /// <summary>
        /// Return true if a proxy client with the given dir name has been saved.
        /// </summary>
        /// <param name="dirname">
        /// The dirname.
        /// </param>
        /// <returns>
        /// True if proxy client with the dirname is present.
        /// </returns>
        private bool ContainsProxyClientWithDirName(string dirname)
        {
            // The match is exact and case sensitive, and an empty client list gives false.
            return this.ProxyClients.Any(o => this.MakeClientDirectoryString(o.Details).Equals(dirname));
        }

        #endregion
    }
}
