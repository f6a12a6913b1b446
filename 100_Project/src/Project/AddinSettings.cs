/*
 * A child worker whose run deletes, recursively, the folder named by the client's DataName under
 * the ResolveConfig root, if that folder exists.
 */
using System.IO;

using PRIRORA.UtilsLib;

namespace Project
{
    internal class AddinSettings : FileSerializer
    {
        private readonly ImageQueue handlerSet;

        public AddinSettings(FileSerializer parent, string name, ImageQueue proxy)
            : base(parent, name)
        {
            this.handlerSet = proxy;
        }

        protected override void ToggleAssistant()
        {
            // delete client root folder in configuration
            string folder = Path.Combine(BookmarkTreePaneSite.ResolveConfig, this.handlerSet.Details.DataName);
            // Checking first keeps a missing folder from making Directory.Delete throw.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
