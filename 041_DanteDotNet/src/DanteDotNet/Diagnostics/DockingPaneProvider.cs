using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Provider for groups of commands that use the current domain handler
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class DockingPaneProvider : ICommand
    {
        /// <summary>
        /// Groups all domain commands under one "Domains" level so they appear together when added
        /// to a parent level.
        /// </summary>
        private readonly CmdLevel domainsLevel;

        /// <summary>
        /// Each command object is created only to read its Cmd; later Cmd reads elsewhere build new
        /// Cmd instances.
        /// </summary>
        public DockingPaneProvider()
        {
            // Create the highest level of commands
            domainsLevel = new CmdLevel("Domains", "Domains commands");

            // Now add commands
            domainsLevel.AddCmd(new PluginDictionary().Cmd);
            domainsLevel.AddCmd(new FileInfo().Cmd);
            domainsLevel.AddCmd(new VectorList().Cmd);
            domainsLevel.AddCmd(new BookmarkTableDirectoryManager().Cmd);
            domainsLevel.AddCmd(new DirectoryManagerDirectoryManager().Cmd);
            domainsLevel.AddCmd(new LineContextDirectoryManager().Cmd);
            domainsLevel.AddCmd(new MenuItemSiteDirectoryManager().Cmd);
            domainsLevel.AddCmd(new DriveLoaderDirectoryManager().Cmd);
            domainsLevel.AddCmd(new BookmarkCollectionDirectoryManager().Cmd);
            domainsLevel.AddCmd(new PaneContextDirectoryManager().Cmd);
            domainsLevel.AddCmd(new DriveResolverDirectoryManager().Cmd);
        }

        #region ICommand Members

        /// <summary>
        /// Add a command, or group of commands to the specified level.
        /// </summary>
        /// <param name="level">
        /// Command level upon which to add the command(s).
        /// </param>
        public void AddToLevel(CmdLevel level)
        {
            // Adds the whole Domains group as one sub-level rather than adding each command
            // separately.
            level.AddCmd(domainsLevel);
        }

        #endregion
    }
}
