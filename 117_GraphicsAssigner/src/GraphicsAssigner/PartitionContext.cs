using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public static class PartitionContext
    {
        public static bool LoadMenuItem(AssignerRegularity first, AssignerRegularity second)
        {
            // There are three explicit first/second pairings. If none of them matches, the pairing
            // falls back to a fourth combined test.
            if (!((PRIRORA.UIConfig.DirectoryProviderPaneSite.CloneDirectory(first) && PRIRORA.UIConfig.DirectoryProviderPaneSite.TestMethod(second))
                || (PRIRORA.UIConfig.DirectoryProviderPaneSite.CleanPath(first) && PRIRORA.UIConfig.DirectoryProviderPaneSite.ConnectPath(second))
                || (PRIRORA.UIConfig.DirectoryProviderPaneSite.CopyDatabase(first) && PRIRORA.UIConfig.DirectoryProviderPaneSite.EditAssembly(second))))
            {
                return PRIRORA.UIConfig.DirectoryProviderPaneSite.ResolveOptions(first) && PRIRORA.UIConfig.DirectoryProviderPaneSite.EnableConnection(second);
            }
            return true;
        }

        /// <summary>
        /// Only applies to mono-type panels. This checks whether the given path
        /// and the path of the given panel are a Master/Regular pair.
        /// If so, this returns which one is the master, and which
        /// is the Regular.
        /// </summary>
        /// <param name="panel">The context panel.</param>
        /// <param name="path">
        /// The path that may be concatenated with the panel's path.
        /// </param>
        /// <param name="master">
        /// Returned master path.  Will be null
        /// if there is not panel combination.
        /// </param>
        /// <param name="slave">
        /// Returned slave/regular path.  Will be null
        /// if there is not panel combination.
        /// </param>
        public static void RebuildNode(IconSerializer panel,
                                RegularAndRegularity path,
                                out RegularAndRegularity master,
                                out RegularAndRegularity slave)
        {
            master = null;
            slave = null;

            if (panel == null)
                return;

            // Copies are made so that the values compared and returned are fresh objects rather
            // than the panel's own instances.
            var panelPath = new RegularAndRegularity(panel.SearchServer.Regularity, panel.SearchServer.Regular);
            var givenPath = new RegularAndRegularity(path.Regularity, path.Regular);

            // Check if the path is on the panel.
            if (panel.OrderDisk.ContainsValue(givenPath))
            {
                master = givenPath;
                slave = panelPath;
                return;
            }

            if (panel.RebuildStore.ContainsValue(givenPath))
            {
                master = panelPath;
                slave = givenPath;
                return;
            }

            // The type rules are tried in both orders. The given path becomes master only if the
            // panel's type can serve as its partner, and if neither order passes, both outputs
            // stay null.
            if (LoadMenuItem(panelPath.Regularity, givenPath.Regularity))
            {
                master = givenPath;
                slave = panelPath;
            }
            else if (LoadMenuItem(givenPath.Regularity, panelPath.Regularity))
            {
                master = panelPath;
                slave = givenPath;
            }
        }
    }
}
