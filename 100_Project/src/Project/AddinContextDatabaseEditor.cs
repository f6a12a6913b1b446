/*
 * Deletes one proxy client's temporary load directory: DoTheWork joins the project temp directory
 * with the client's tag name and removes that directory and everything in it.
 */
using System.IO; 

namespace Project
{
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    internal class AddinContextDatabaseEditor : WorkElement
    {
        #region PAPrivateInterfaces

        private readonly ProxyClient proxyClient;

        #endregion PAPrivateInterfaces

        #region PAPublicInterfaces

        public AddinContextDatabaseEditor(WorkElement parent, string description, ProxyClient client)
            : base(parent, description)
        {
            proxyClient = client;
        }

        #endregion PAPublicInterfaces

        #region PAProtectedInterfaces

        protected override void DoTheWork()
        {
            // Basic data load location
            string dir = Path.Combine(SystemFilePaths.ProjectTempDir, proxyClient.Details.TagName);
            // A missing directory is not an error and nothing happens, so running this twice is
            // harmless.
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        #endregion PAProtectedInterfaces
    }
}
